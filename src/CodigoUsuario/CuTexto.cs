using System;

namespace Utilitarios.CodigoUsuario
{
  /// <summary>
  /// Holds no state, so one instance can serve any number of searches.
  /// </summary>
  public class CuTexto
  {
    public CuTexto() { }

    //Devuelve un arreglo string: en la posición 0 la posición siguiente al tag de fin (desde la cual seguir buscando)
    //y en la posición 1 el contenido entre los tag; null cuando no se encuentra alguno de los tag.
    public string[] ExtraerContenidoEntreTag(string contenido, int posicion, string tagInicio, string tagFin,
                                             StringComparison comparacion)
    {
      // posicion must lie between 0 and contenido.Length, or IndexOf throws.
      int posInicio = contenido.IndexOf(tagInicio, posicion, comparacion);
      if (posInicio == -1)
      {
        return null;
      }
      posInicio = posInicio + tagInicio.Length;
      int posFin = contenido.IndexOf(tagFin, posInicio, comparacion);
      if (posFin == -1)
      {
        return null;
      }
      // For "<p>uno</p>" from 0, the content starts at 3 and "</p>" at 6, giving {"10", "uno"}.
      return new string[] { (posFin + tagFin.Length).ToString(), contenido.Substring(posInicio, posFin - posInicio) };
    }

    //Devuelve el contenido entre los tag, o "" cuando no se encuentra alguno de los tag.
    public string ExtraerContenidoEntreTagString(string contenido, int posicion, string tagInicio, string tagFin,
                                                 StringComparison comparacion)
    {
      string[] resultado = ExtraerContenidoEntreTag(contenido, posicion, tagInicio, tagFin, comparacion);
      return resultado == null ? "" : resultado[1];
    }
  }
}
