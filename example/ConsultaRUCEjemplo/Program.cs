/*
 * Queries each command-line argument with ConsultaRUC and prints the EnSUNAT it returns, awaiting
 * each query before the next, so lookups run one at a time and output keeps argument order. A null
 * result is reported as a missing number. Otherwise the response type and message are printed, and
 * the detail fields only when the type is 1.
 */
using System;
using System.Threading.Tasks;
using Utilitarios;
using Utilitarios.EntidadNegocio;

namespace ConsultaRUCEjemplo
{
  // Ejemplo: consulta cada RUC dado en la línea de comandos e imprime la respuesta
  public class Program
  {
    public static async Task Main(string[] args)
    {
      // With no arguments the loop body never runs and nothing is printed.
      foreach (string ruc in args)
      {
        // A new ConsultaRUC is built for every argument, so no state is carried from one query to
        // the next here.
        EnSUNAT enSUNAT = await new ConsultaRUC().FnConsultaRUC(ruc);
        Console.WriteLine("RUC \"{0}\":", ruc);
        // A blank argument such as " " gives null rather than an EnSUNAT with an error type, as
        // the tests check.
        if (enSUNAT == null)
        {
          Console.WriteLine("  No se indicó un número de RUC.");
        }
        else
        {
          Console.WriteLine("  TipoRespuesta: {0}", enSUNAT.TipoRespuesta);
          Console.WriteLine("  MensajeRespuesta: {0}", enSUNAT.MensajeRespuesta);
          if (enSUNAT.TipoRespuesta == 1)
          {
            Console.WriteLine("  RazonSocial: {0}", enSUNAT.RazonSocial);
            Console.WriteLine("  TipoContribuyente: {0}", enSUNAT.TipoContribuyente);
            Console.WriteLine("  NombreComercial: {0}", enSUNAT.NombreComercial);
            Console.WriteLine("  FechaInscripcion: {0}", enSUNAT.FechaInscripcion);
            Console.WriteLine("  FechaInicioActividades: {0}", enSUNAT.FechaInicioActividades);
            Console.WriteLine("  EstadoContribuyente: {0}", enSUNAT.EstadoContribuyente);
            Console.WriteLine("  CondicionContribuyente: {0}", enSUNAT.CondicionContribuyente);
            Console.WriteLine("  DomicilioFiscal: {0}", enSUNAT.DomicilioFiscal);
            // This field, like ComprobantesPago, SistemaEmisionComprobante and Padrones, holds
            // table-row markup, so it prints as raw HTML rows.
            Console.WriteLine("  ActividadesEconomicas: {0}", enSUNAT.ActividadesEconomicas);
            Console.WriteLine("  ComprobantesPago: {0}", enSUNAT.ComprobantesPago);
            Console.WriteLine("  SistemaEmisionComprobante: {0}", enSUNAT.SistemaEmisionComprobante);
            Console.WriteLine("  AfiliadoPLEDesde: {0}", enSUNAT.AfiliadoPLEDesde);
            Console.WriteLine("  Padrones: {0}", enSUNAT.Padrones);
          }
        }
      }
    }
  }
}
