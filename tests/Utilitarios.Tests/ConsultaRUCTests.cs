/*
 * Runs the SUNAT stub on a free local port and points ConsultaRUC at it through SUNAT_URL. It then
 * checks a full lookup and each error path against what the stub sends. xUnit makes a new instance
 * per test, so each test gets its own server and a reset SUNAT_URL.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using SunatStub;
using Utilitarios.EntidadNegocio;
using Xunit;

namespace Utilitarios.Tests
{
  // Consulta el sustituto de la SUNAT (stubs/SunatStub), iniciado en un puerto libre de 127.0.0.1
  public class ConsultaRUCTests : IAsyncLifetime
  {
    private WebApplication servidor;

    public async Task InitializeAsync()
    {
      servidor = ServidorSunat.Crear("http://127.0.0.1:0");
      await servidor.StartAsync();
      // Urls is read after StartAsync, when it holds the bound port instead of 0.
      Environment.SetEnvironmentVariable("SUNAT_URL", servidor.Urls.First());
    }

    public async Task DisposeAsync()
    {
      await servidor.DisposeAsync();
    }

    [Fact]
    public async Task ConsultaUnRUCDeLosDatos()
    {
      EnSUNAT enSUNAT = await new ConsultaRUC().FnConsultaRUC("10999999992");
      Assert.Equal(1, enSUNAT.TipoRespuesta);
      Assert.Equal("Ok", enSUNAT.MensajeRespuesta);
      Assert.Equal("10999999992 - QUISPE MAMANI ROSA ELENA", enSUNAT.RazonSocial);
      Assert.Equal("PERSONA NATURAL CON NEGOCIO", enSUNAT.TipoContribuyente);
      Assert.Equal("-", enSUNAT.NombreComercial);
      Assert.Equal("02/08/2018", enSUNAT.FechaInscripcion);
      Assert.Equal("02/08/2018", enSUNAT.FechaInicioActividades);
      Assert.Equal("ACTIVO", enSUNAT.EstadoContribuyente);
      Assert.Equal("HABIDO", enSUNAT.CondicionContribuyente);
      // The stub HTML-encodes '&', 'Ñ' and 'Í', so this checks that decoded text comes back.
      Assert.Equal("JR. PEÑA & CÍA NRO. 456 AREQUIPA - AREQUIPA - CAYMA", enSUNAT.DomicilioFiscal);
      // The stub wraps rows in a table with tbody and line breaks. Only the bare row is expected.
      Assert.Equal("<tr><td>Principal - 5610 - ACTIVIDADES DE RESTAURANTES</td></tr>", enSUNAT.ActividadesEconomicas);
      Assert.Equal("<tr><td>BOLETA DE VENTA</td></tr>", enSUNAT.ComprobantesPago);
      Assert.Equal("<tr><td>MANUAL</td></tr>", enSUNAT.SistemaEmisionComprobante);
      Assert.Equal("-", enSUNAT.AfiliadoPLEDesde);
      Assert.Equal("<tr><td>NINGUNO</td></tr>", enSUNAT.Padrones);
    }

    [Fact]
    public async Task DevuelveLosMensajesDeError()
    {
      ConsultaRUC consultaRUC = new ConsultaRUC();
      // Four digits fail the stub's eleven-digit check, giving its "no es válido" page.
      EnSUNAT enSUNAT = await consultaRUC.FnConsultaRUC("2099");
      Assert.Equal(2, enSUNAT.TipoRespuesta);
      Assert.EndsWith("Detalle: El número de RUC 2099 no es válido.", enSUNAT.MensajeRespuesta);

      // Eleven digits pass that check but match no stub contribuyente, giving "no existe".
      enSUNAT = await consultaRUC.FnConsultaRUC("20111111111");
      Assert.Equal(2, enSUNAT.TipoRespuesta);
      Assert.EndsWith("Detalle: El número de RUC 20111111111 no existe.", enSUNAT.MensajeRespuesta);

      Assert.Null(await consultaRUC.FnConsultaRUC(" "));

      // Appending /otra points at an address the stub has no route for, so the main-page step
      // fails. This change lasts only for this test.
      Environment.SetEnvironmentVariable("SUNAT_URL", servidor.Urls.First() + "/otra");
      enSUNAT = await consultaRUC.FnConsultaRUC("10999999992");
      Assert.Equal(2, enSUNAT.TipoRespuesta);
      Assert.StartsWith("Ocurrió un inconveniente al consultar la página principal", enSUNAT.MensajeRespuesta);
    }
  }
}
