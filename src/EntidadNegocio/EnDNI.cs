/*
 * Holds EnDNI and its nested data classes, one request and one response class named for JNE and
 * one request class for a second source, each only exposing read-write properties over private
 * backing fields with no checks or logic.
 */
namespace Utilitarios.EntidadNegocio
{
  public class EnDNI
  {
    public EnDNI() { }

    public class DatoJNESolictud
    {
      private string m_CODDNI;

      public string CODDNI
      {
        get { return this.m_CODDNI; }
        set { this.m_CODDNI = value; }
      }
    }

    public class DatoJNERespuesta
    {
      private string m_data;
      private bool m_success;
      private string m_mensaje;

      public string data
      {
        get { return this.m_data; }
        set { this.m_data = value; }
      }

      public bool success
      {
        get { return this.m_success; }
        set { this.m_success = value; }
      }

      public string mensaje
      {
        get { return this.m_mensaje; }
        set { this.m_mensaje = value; }
      }
    }

    public class DatoExterno1Solicitud
    {
      private string m_Token;
      private string m_DNI;

      /// <summary>
      /// The public name _token differs from its backing field m_Token; only the property names are
      /// visible outside.
      /// </summary>
      public string _token
      {
        get { return this.m_Token; }
        set { this.m_Token = value; }
      }

      public string dni
      {
        get { return this.m_DNI; }
        set { this.m_DNI = value; }
      }
    }
  }
}
