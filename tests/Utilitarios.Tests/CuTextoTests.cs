/*
 * Checks that the first element CuTexto returns is the offset just past the closing tag, usable as
 * the next search start. Also checks that a missing tag gives null or "".
 */
using System;
using Utilitarios.CodigoUsuario;
using Xunit;

namespace Utilitarios.Tests
{
  public class CuTextoTests
  {
    private readonly CuTexto cuTexto = new CuTexto();

    [Fact]
    public void LeeCamposSeguidosPasandoLaPosicionDevuelta()
    {
      string html = "<p>uno</p><p>dos</p>";
      string[] resultado = cuTexto.ExtraerContenidoEntreTag(html, 0, "<p>", "</p>", StringComparison.Ordinal);
      // "<p>uno</p>" is 10 characters, so the next search starts at 10. The second pair ends at
      // 20.
      Assert.Equal(new[] { "10", "uno" }, resultado);
      resultado = cuTexto.ExtraerContenidoEntreTag(html, Convert.ToInt32(resultado[0]), "<p>", "</p>",
                                                   StringComparison.Ordinal);
      Assert.Equal(new[] { "20", "dos" }, resultado);
    }

    [Fact]
    public void SinTagDevuelveNuloOVacio()
    {
      string html = "<p>uno</p><b>abierto";
      Assert.Null(cuTexto.ExtraerContenidoEntreTag(html, 0, "<i>", "</i>", StringComparison.Ordinal));
      // "<b>" is found but "</b>" never follows, which still gives null.
      Assert.Null(cuTexto.ExtraerContenidoEntreTag(html, 0, "<b>", "</b>", StringComparison.Ordinal));
      // From offset 10 no "<p>" remains, since the search starts there.
      Assert.Null(cuTexto.ExtraerContenidoEntreTag(html, 10, "<p>", "</p>", StringComparison.Ordinal));
      Assert.Equal("", cuTexto.ExtraerContenidoEntreTagString(html, 0, "<b>", "</b>", StringComparison.Ordinal));
      Assert.Equal("uno", cuTexto.ExtraerContenidoEntreTagString(html, 0, "<p>", "</p>", StringComparison.Ordinal));
    }
  }
}
