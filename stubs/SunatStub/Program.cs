// Sustituto del sitio e-consultaruc de la SUNAT (https://e-consultaruc.sunat.gob.pe), para ejecutar y probar
// ConsultaRUC sin internet. No es código de la SUNAT: está escrito a partir de lo que ConsultaRUC envía y de lo que
// ObtenerDatos lee. Los contribuyentes salen de contribuyentes.txt (uno por línea, campos separados por '|').
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace SunatStub
{
  public class ServidorSunat
  {
    private const string Ruta = "/cl-ti-itmrconsruc/jcrS00Alias";
    private const string CookieSesion = "JSESSIONID";

    public static void Main(string[] args)
    {
      Crear(args.Length > 0 ? args[0] : "http://127.0.0.1:5080").Run();
    }

    // Construye la aplicación que escucha en la dirección indicada
    public static WebApplication Crear(string url)
    {
      Dictionary<string, string[]> contribuyentes = new Dictionary<string, string[]>();
      foreach (string linea in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "contribuyentes.txt")))
      {
        if (linea.Trim() != "")
        {
          string[] campos = linea.Split('|');
          contribuyentes[campos[0]] = campos;
        }
      }
      // Número random de cada sesión
      ConcurrentDictionary<string, string> sesiones = new ConcurrentDictionary<string, string>();

      WebApplicationBuilder builder = WebApplication.CreateBuilder();
      // Como el sitio real, solo atiende pedidos dirigidos a su propio host
      builder.Configuration["AllowedHosts"] = new Uri(url).Host;
      WebApplication app = builder.Build();
      app.Urls.Add(url);
      app.MapGet(Ruta, (HttpContext contexto) =>
      {
        string sesion = Guid.NewGuid().ToString("N");
        sesiones[sesion] = "";
        contexto.Response.Cookies.Append(CookieSesion, sesion);
        return Results.Content(Pagina("Consulta RUC", "<form method=\"post\" action=\"jcrS00Alias\"></form>"),
                               "text/html; charset=utf-8");
      });
      app.MapPost(Ruta, async (HttpContext contexto) =>
      {
        if (contexto.Request.Headers.Origin != contexto.Request.Scheme + "://" + contexto.Request.Host)
        {
          return Results.StatusCode(403);
        }
        IFormCollection formulario = await contexto.Request.ReadFormAsync();
        string sesion = contexto.Request.Cookies[CookieSesion] ?? "";
        string html;
        if (formulario["accion"] == "consPorTipdoc")
        {
          string numRnd = Random.Shared.Next(100000000, 1000000000).ToString();
          sesiones[sesion] = numRnd;
          html = Pagina("Consulta RUC", "<form method=\"post\" action=\"jcrS00Alias\">" +
                                        "<input type=\"hidden\" name=\"numRnd\" value=\"" + numRnd + "\"></form>");
        }
        else if (formulario["accion"] == "consPorRuc")
        {
          string nroRuc = formulario["nroRuc"].ToString();
          string numRnd;
          string[] campos;
          if (!sesiones.TryGetValue(sesion, out numRnd) || numRnd == "" || numRnd != formulario["numRnd"])
          {
            html = Pagina(".:: Pagina de Error ::.", "<p class=\"error\">La sesión no es válida o ha expirado.</p>");
          }
          else if (!Regex.IsMatch(nroRuc, "^[0-9]{11}$"))
          {
            html = Pagina(".:: Pagina de Mensajes ::.", "<p class=\"error\">El número de RUC " +
                                                        WebUtility.HtmlEncode(nroRuc) + " no es válido.</p>");
          }
          else if (!contribuyentes.TryGetValue(nroRuc, out campos))
          {
            html = Pagina("Consulta RUC", "<div class=\"panel\"><strong>El número de RUC " + nroRuc +
                                          " no existe.</strong></div>");
          }
          else
          {
            html = Pagina("Consulta RUC", Resultado(campos));
          }
        }
        else
        {
          return Results.NotFound();
        }
        return Results.Content(html, "text/html; charset=utf-8");
      });
      return app;
    }

    private static string Pagina(string titulo, string cuerpo)
    {
      return "<HTML><HEAD><TITLE>" + titulo + "</TITLE></HEAD><BODY>" + cuerpo + "</BODY></HTML>";
    }

    // Página de resultado, en el orden en que ObtenerDatos lee los campos
    private static string Resultado(string[] campos)
    {
      StringBuilder html = new StringBuilder("<div class=\"list-group\">");
      html.Append("<h4 class=\"list-group-item-heading\">Número de RUC:</h4>");
      html.Append("<h4 class=\"list-group-item-heading\">" + campos[0] + " - " + WebUtility.HtmlEncode(campos[1]) + "</h4>");
      for (int i = 2; i <= 13; i++)
      {
        string valor = WebUtility.HtmlEncode(campos[i]);
        if (i >= 9 && i != 12)
        {
          //ActividadesEconomicas, ComprobantesPago, SistemaEmisionComprobante y Padrones van en tablas
          html.Append("<table class=\"table\"><tbody>\r\n\t<tr><td>" + valor + "</td></tr>\r\n</tbody></table>");
        }
        else
        {
          html.Append("<p class=\"list-group-item-text\">" + valor + "</p>");
        }
      }
      html.Append("</div><div class=\"panel-footer text-center\">Consulta RUC</div>");
      return html.ToString();
    }
  }
}
