/*
 * Queries a remote RUC lookup web site and turns its HTML answer into an EnSUNAT object.
 * FnConsultaRUC runs a three-step HTTP exchange over one HttpClient, whose cookie container and
 * default headers carry state between steps: a GET of the search page, a POST of a document-type
 * search whose reply holds a hidden numRnd value, and a POST of the RUC query that sends that
 * value back. The HTML-decoded reply of the last step goes to ObtenerDatos. It classifies the page
 * by its title and reads the company fields in a fixed document order. TipoRespuesta 1 marks a
 * full parse; other values come with a text in MensajeRespuesta.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Utilitarios.CodigoUsuario;
using Utilitarios.EntidadNegocio;

namespace Utilitarios
{
  public class ConsultaRUC
  {
    /// <summary>
    /// Parses one already HTML-decoded result page. It first compares the exact text of the
    /// &lt;HEAD&gt;&lt;TITLE&gt; element against two known titles, and only if neither matches does
    /// it look for the data block. It never throws on a missing field; it stops at the first failed
    /// extraction and returns whatever was filled so far.
    /// </summary>
    private EnSUNAT ObtenerDatos(string contenidoHTML)
    {
      CuTexto cuTexto = new CuTexto();
      EnSUNAT enConsultaRUC = new EnSUNAT();
      string strComienzoTag = "<HEAD><TITLE>";
      string strFinTag = "</TITLE></HEAD>";
      string contenidoTitulo = cuTexto.ExtraerContenidoEntreTagString(contenidoHTML, 0, strComienzoTag, strFinTag,
                                                                      StringComparison.Ordinal);
      // A message page yields TipoRespuesta 2 and an error page yields 3, both with the text of
      // the first <p class="error"> as the message; the comparison is ordinal and exact, so any
      // change in spacing or case of the title sends the page to the else branch.
      if (contenidoTitulo == ".:: Pagina de Mensajes ::.")
      {
        strComienzoTag = "<p class=\"error\">";
        strFinTag = "</p>";
        enConsultaRUC.TipoRespuesta = 2;
        enConsultaRUC.MensajeRespuesta = cuTexto.ExtraerContenidoEntreTagString(contenidoHTML, 0, strComienzoTag,
                                                                                strFinTag, StringComparison.Ordinal);
      }
      else if (contenidoTitulo == ".:: Pagina de Error ::.")
      {
        strComienzoTag = "<p class=\"error\">";
        strFinTag = "</p>";
        enConsultaRUC.TipoRespuesta = 3;
        enConsultaRUC.MensajeRespuesta = cuTexto.ExtraerContenidoEntreTagString(contenidoHTML, 0, strComienzoTag,
                                                                                strFinTag, StringComparison.Ordinal);
      }
      else
      {
        // TipoRespuesta starts at 2 here and is raised to 1 only at the end of the full chain, so
        // a page that breaks the chain part way still reports failure.
        enConsultaRUC.TipoRespuesta = 2;
        strComienzoTag = "<div class=\"list-group\">";
        strFinTag = "<div class=\"panel-footer text-center\">";
        contenidoTitulo = cuTexto.ExtraerContenidoEntreTagString(contenidoHTML, 0, strComienzoTag, strFinTag,
                                                                 StringComparison.Ordinal);
        // An empty list-group block means the page has no data section, so the first <strong> text
        // is used as the reason, with a fixed Spanish fallback when even that is empty.
        if (contenidoTitulo == "")
        {
          strComienzoTag = "<strong>";
          strFinTag = "</strong>";
          enConsultaRUC.MensajeRespuesta = cuTexto.ExtraerContenidoEntreTagString(contenidoHTML, 0, strComienzoTag,
                                                                                  strFinTag, StringComparison.Ordinal);
          if (enConsultaRUC.MensajeRespuesta == "")
          {
            enConsultaRUC.MensajeRespuesta = "No se encuentra las cabeceras principales del contenido HTML";
          }
        }
        else
        {
          // From here on all searches run only inside the extracted list-group block, so positions
          // returned by the extractor are offsets into this shorter string, not into the full
          // page.
          contenidoHTML = contenidoTitulo;
          enConsultaRUC.MensajeRespuesta = "Mensaje del inconveniente no especificado";
          strComienzoTag = "<h4 class=\"list-group-item-heading\">";
          strFinTag = "</h4>";
          // Only the presence of the heading tag is checked case-insensitively; the extraction
          // calls that follow use ordinal, case-sensitive matching.
          int posBuscar = contenidoHTML.IndexOf(strComienzoTag, 0, StringComparison.OrdinalIgnoreCase);
          if (posBuscar > -1)
          {
            // Moves the start past the first heading's opening tag, so the extraction below
            // searches for the heading tag again from there; for example a match at 120 plus the
            // 36-character tag starts the search at 156.
            posBuscar = posBuscar + strComienzoTag.Length;
            //Extrae Razon Social
            string[] resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML, posBuscar, strComienzoTag, strFinTag,
                                                                  StringComparison.Ordinal);
            if (resultado != null)
              //La función devuelve un arreglo string, en la posición 0 devuelve una posición desde el cual seguir buscando y en la posición 1 devuleve el contenido entre los tag.
            {
              enConsultaRUC.RazonSocial = resultado[1];
              //Extrae Tipo
              strComienzoTag = "<p class=\"list-group-item-text\">";
              strFinTag = "</p>";
              // Each following field is read from the next <p class="list-group-item-text"> after
              // the previous result's position in resultado[0], so fields are matched purely by
              // order: an extra or missing paragraph shifts every later field by one.
              resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML, Convert.ToInt32(resultado[0]), strComienzoTag,
                                                           strFinTag, StringComparison.Ordinal);
              if (resultado != null)
              {
                enConsultaRUC.TipoContribuyente = resultado[1];
                //Extrae NombreComercial
                resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML, Convert.ToInt32(resultado[0]),
                                                             strComienzoTag, strFinTag, StringComparison.Ordinal);
                if (resultado != null)
                {
                  // Line breaks and tabs are stripped from the trade name, economic activities,
                  // receipts, emission system and registries because these come from multi-line
                  // markup; the other fields are at most trimmed.
                  enConsultaRUC.NombreComercial = resultado[1].Replace("\r\n", "").Replace("\t", "").Trim();
                  //Extrae FechaInscripcion
                  resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML, Convert.ToInt32(resultado[0]),
                                                               strComienzoTag, strFinTag, StringComparison.Ordinal);
                  if (resultado != null)
                  {
                    enConsultaRUC.FechaInscripcion = resultado[1];
                    //Extrae FechaInicioActividades
                    resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML, Convert.ToInt32(resultado[0]),
                                                                 strComienzoTag, strFinTag, StringComparison.Ordinal);
                    if (resultado != null)
                    {
                      enConsultaRUC.FechaInicioActividades = resultado[1];
                      //Extrae EstadoContribuyente
                      resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML, Convert.ToInt32(resultado[0]),
                                                                   strComienzoTag, strFinTag, StringComparison.Ordinal);
                      if (resultado != null)
                      {
                        enConsultaRUC.EstadoContribuyente = resultado[1].Trim();
                        //Extrae CondicionContribuyente
                        resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML, Convert.ToInt32(resultado[0]),
                                                                     strComienzoTag, strFinTag,
                                                                     StringComparison.Ordinal);
                        if (resultado != null)
                        {
                          enConsultaRUC.CondicionContribuyente = resultado[1].Trim();
                          //Extrae DomicilioFiscal
                          resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML, Convert.ToInt32(resultado[0]),
                                                                       strComienzoTag, strFinTag,
                                                                       StringComparison.Ordinal);
                          if (resultado != null)
                          {
                            enConsultaRUC.DomicilioFiscal = resultado[1].Trim();
                            //Extrae ActividadesEconomicas
                            strComienzoTag = "<tbody>";
                            strFinTag = "</tbody>";
                            resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML, Convert.ToInt32(resultado[0]),
                                                                         strComienzoTag, strFinTag,
                                                                         StringComparison.Ordinal);
                            if (resultado != null)
                            {
                              enConsultaRUC.ActividadesEconomicas = resultado[1].Replace("\r\n", "").Replace("\t", "").Trim();
                              //Extrae ComprobantesPago
                              resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML, Convert.ToInt32(resultado[0]),
                                                                           strComienzoTag, strFinTag,
                                                                           StringComparison.Ordinal);
                              if (resultado != null)
                              {
                                enConsultaRUC.ComprobantesPago = resultado[1].Replace("\r\n", "").Replace("\t", "")
                                                                             .Trim();
                                //Extrae SistemaEmisionComprobante
                                resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML,
                                                                             Convert.ToInt32(resultado[0]),
                                                                             strComienzoTag, strFinTag,
                                                                             StringComparison.Ordinal);
                                if (resultado != null)
                                {
                                  enConsultaRUC.SistemaEmisionComprobante = resultado[1].Replace("\r\n", "")
                                                                             .Replace("\t", "").Trim();
                                  //Extrae AfiliadoPLE
                                  strComienzoTag = "<p class=\"list-group-item-text\">";
                                  strFinTag = "</p>";
                                  resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML,
                                                                               Convert.ToInt32(resultado[0]),
                                                                               strComienzoTag, strFinTag,
                                                                               StringComparison.Ordinal);
                                  // The value found here is stored in AfiliadoPLEDesde;
                                  // AfiliadoPLE itself is not assigned anywhere in this method.
                                  if (resultado != null)
                                  {
                                    //Extrae AfiliadoPLEDesde
                                    enConsultaRUC.AfiliadoPLEDesde = resultado[1];
                                    //Extrae Padrones
                                    strComienzoTag = "<tbody>";
                                    strFinTag = "</tbody>";
                                    resultado = cuTexto.ExtraerContenidoEntreTag(contenidoHTML,
                                                                                 Convert.ToInt32(resultado[0]),
                                                                                 strComienzoTag, strFinTag,
                                                                                 StringComparison.Ordinal);
                                    if (resultado != null)
                                    {
                                      enConsultaRUC.Padrones = resultado[1].Replace("\r\n", "").Replace("\t", "").Trim();
                                    }
                                  }
                                  // Success is set once SistemaEmisionComprobante is read, whether
                                  // or not the PLE paragraph and the registries table were found,
                                  // so AfiliadoPLEDesde and Padrones may still be null on a
                                  // response marked Ok.
                                  enConsultaRUC.TipoRespuesta = 1;
                                  enConsultaRUC.MensajeRespuesta = "Ok";
                                }
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      return enConsultaRUC;
    }

    /// <summary>
    /// Returns null for a null or blank RUC; otherwise it always returns an EnSUNAT. On success
    /// that is the parsed object; on failure it carries TipoRespuesta and a message, and may hold
    /// fields left by a partial parse. The RUC text is sent as given, without format checks.
    /// </summary>
    public async Task<EnSUNAT> FnConsultaRUC(string pRUC)
    {
      EnSUNAT consultaRUC = new EnSUNAT();
      int tipoRespuesta = 2;
      string urlPadre;
      // Dirección del sitio de la SUNAT, configurable con la variable de entorno SUNAT_URL
      string urlSunat = Environment.GetEnvironmentVariable("SUNAT_URL") ?? "https://e-consultaruc.sunat.gob.pe";
      string strMensaje = "";
      string strRUC = pRUC;
      if (string.IsNullOrWhiteSpace(strRUC))
      {
        return null;
      }

      CuTexto cuTexto = new CuTexto();
      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();
      // The handler's cookie container is shared by every request made through httpPadre, so
      // cookies set by the first GET are sent on both POSTs; a new client per request would lose
      // that session.
      CookieContainer cookies = new CookieContainer();
      HttpClientHandler handler = new HttpClientHandler();
      handler.CookieContainer = cookies;
      handler.UseCookies = true;
      HttpClient httpPadre = new HttpClient(handler);
      try
      {
        // These default headers are sent on every later request too, because DefaultRequestHeaders
        // persist on the client for its lifetime.
        httpPadre.DefaultRequestHeaders.Add("Host", new Uri(urlSunat).Authority);
        httpPadre.DefaultRequestHeaders.Add("sec-ch-ua", " \" Not A;Brand\";v=\"99\", \"Chromium\";v=\"90\", \"Google Chrome\";v=\"90\"");
        httpPadre.DefaultRequestHeaders.Add("sec-ch-ua-mobile", "?0");
        httpPadre.DefaultRequestHeaders.Add("Sec-Fetch-Dest", "document");
        httpPadre.DefaultRequestHeaders.Add("Sec-Fetch-Mode", "navigate");
        httpPadre.DefaultRequestHeaders.Add("Sec-Fetch-Site", "none");
        httpPadre.DefaultRequestHeaders.Add("Sec-Fetch-User", "?1");
        httpPadre.DefaultRequestHeaders.Add("Upgrade-Insecure-Requests", "1");
        httpPadre.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.3; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/88.0.4324.150 Safari/537.36");
        // This assignment changes the protocol list for the whole process, not only for this
        // client, and must run before the first request to apply to it.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 |
                                               SecurityProtocolType.Tls12;
        // Ingreso a la página padre
        await Task.Delay(100);
        urlPadre = urlSunat + "/cl-ti-itmrconsruc/jcrS00Alias";
        HttpResponseMessage httpRespuesta = await httpPadre.GetAsync(new Uri(urlPadre));

        try
        {
          if (httpRespuesta.IsSuccessStatusCode)
          {
            await Task.Delay(100);
            // Sec-Fetch-Site is removed before re-adding because Add appends a second value
            // instead of replacing the first; Origin and Referer are added only now so the POSTs
            // look like navigation from the page just loaded.
            httpPadre.DefaultRequestHeaders.Remove("Sec-Fetch-Site");
            httpPadre.DefaultRequestHeaders.Add("Origin", new Uri(urlSunat).GetLeftPart(UriPartial.Authority));
            httpPadre.DefaultRequestHeaders.Add("Referer", urlPadre);
            httpPadre.DefaultRequestHeaders.Add("Sec-Fetch-Site", "same-origin");
            // La página posiblemente requiera 2 veces para realizar la consulta
            string strNroDocumento = "12345678";
            List<KeyValuePair<string, string>> formContentNROTIPODOC = new List<KeyValuePair<string, string>>();
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("accion", "consPorTipdoc"));
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("razSoc", ""));
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("nroRuc", ""));
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("nrodoc", strNroDocumento));
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("contexto", "ti-it"));
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("modo", "1"));
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("search1", ""));
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("rbtnTipo", "2"));
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("tipdoc", "1"));
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("search2", strNroDocumento));
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("search3", ""));
            formContentNROTIPODOC.Add(new KeyValuePair<string, string>("codigo", ""));
            FormUrlEncodedContent content2 = new FormUrlEncodedContent(formContentNROTIPODOC);
            urlPadre = urlSunat + "/cl-ti-itmrconsruc/jcrS00Alias";
            HttpResponseMessage httpRespuestaRandom = await httpPadre.PostAsync(urlPadre, content2);

            try
            {
              if (httpRespuestaRandom.IsSuccessStatusCode)
              {
                await Task.Delay(100);
                string strTodo = await httpRespuestaRandom.Content.ReadAsStringAsync();
                // Takes the text between name="numRnd" value=" and the next "> in the reply; if
                // the page layout changes, whatever this returns is sent unchanged as numRnd.
                string strEsconderNroRandom = cuTexto.ExtraerContenidoEntreTagString(strTodo, 0, "name=\"numRnd\" value=\"",
                                                                                     "\">", StringComparison.Ordinal);
                //Existe un campo oculto, enviarle el valor
                List<KeyValuePair<string, string>> formContent = new List<KeyValuePair<string, string>>();
                formContent.Add(new KeyValuePair<string, string>("accion", "consPorRuc"));
                formContent.Add(new KeyValuePair<string, string>("actReturn", "1"));
                formContent.Add(new KeyValuePair<string, string>("nroRuc", strRUC));
                formContent.Add(new KeyValuePair<string, string>("numRnd", strEsconderNroRandom));
                formContent.Add(new KeyValuePair<string, string>("modo", "1"));
                // Preparar para realizar nuevamente la consulta
                int intContar = 0;
                int intContarMaximo = 3;
                HttpStatusCode statuscode = HttpStatusCode.Unauthorized;
                while ((intContar < intContarMaximo) && statuscode == HttpStatusCode.Unauthorized)
                {
                  // A fresh FormUrlEncodedContent is built on each pass because the previous one
                  // is disposed with its request.
                  FormUrlEncodedContent content = new FormUrlEncodedContent(formContent);
                  using (var httpRespuestaRUC = await httpPadre.PostAsync(urlPadre, content))
                  {
                    statuscode = httpRespuestaRUC.StatusCode;
                    if (!httpRespuestaRUC.IsSuccessStatusCode)
                    {
                      strMensaje = await httpRespuestaRUC.Content.ReadAsStringAsync();
                      strMensaje = string.Format("Ocurrió un inconveniente al consultar los datos del RUC {0}.\r\nDetalle:{1}",
                                                 strRUC, strMensaje);
                    }
                    else
                    {
                      strTodo = await httpRespuestaRUC.Content.ReadAsStringAsync();
                      strTodo = WebUtility.HtmlDecode(strTodo);
                      // The body is HTML-decoded before parsing, so the tag searches in
                      // ObtenerDatos see literal characters instead of entities inside field
                      // values.
                      consultaRUC = ObtenerDatos(strTodo);

                      // A full parse returns at once; the finally blocks still dispose the
                      // responses and the client on the way out.
                      if (consultaRUC.TipoRespuesta == 1)/*Salió ok y se guardó los datos del RUC*/
                      {
                        return consultaRUC;
                      }
                      else
                      {
                        // A page that loads but does not parse fully keeps ObtenerDatos's code (2
                        // or 3) and its message, and the loop then ends because the status was not
                        // 401.
                        tipoRespuesta = consultaRUC.TipoRespuesta;
                        strMensaje = string.Format("No se pudo realizar la consulta del número de RUC {0}.\r\nDetalle: {1}",
                                                   strRUC, consultaRUC.MensajeRespuesta);
                      }
                    }
                  }
                  intContar++;
                }
              }
              else
              {
                strMensaje = await httpRespuestaRandom.Content.ReadAsStringAsync();
                strMensaje = string.Format("Ocurrió un inconveniente al consultar el número random del RUC {0}.\r\nDetalle:{1}",
                                           strRUC, strMensaje);
              }
            }
            finally
            {
              // Each response and finally the client are disposed in nested finally blocks, so an
              // exception from any await still releases every object created before it.
              if (httpRespuestaRandom != null) httpRespuestaRandom.Dispose();
            }
          }
          else
          {
            strMensaje = await httpRespuesta.Content.ReadAsStringAsync();
            strMensaje = string.Format("Ocurrió un inconveniente al consultar la página principal {0}.\r\nDetalle:{1}",
                                       strRUC, strMensaje);
          }
        }
        finally
        {
          if (httpRespuesta != null) httpRespuesta.Dispose();
        }
      }
      finally
      {
        if (httpPadre != null) httpPadre.Dispose();
      }

      stopwatch.Stop();

      // On every failure path the object, possibly partly filled by ObtenerDatos, gets the last
      // recorded code and message; an HTTP failure keeps the initial code 2.
      consultaRUC.TipoRespuesta = tipoRespuesta;
      consultaRUC.MensajeRespuesta = strMensaje;
      return consultaRUC;
    }
  }
}
