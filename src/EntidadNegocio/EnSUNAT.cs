/*
 * EnSUNAT carries one lookup result: each public property reads and writes its own private field,
 * with no validation or conversion. TipoRespuesta tells success from failure. Every other value is
 * kept as text exactly as extracted. Dates are not parsed, and multi-row values stay as HTML row
 * markup.
 */
namespace Utilitarios.EntidadNegocio
{
  public class EnSUNAT
  {
    /// <summary>
    /// 0 after construction. The tests show 1 with "Ok" on success and 2 on failure, with the
    /// reason in m_MensajeRespuesta.
    /// </summary>
    private int m_TipoRespuesta;
    private string m_MensajeRespuesta;
    /// <summary>
    /// As the tests show, this holds the RUC, " - " and the name together, not the name alone.
    /// </summary>
    private string m_RazonSocial;
    private string m_TipoContribuyente;
    private string m_NombreComercial;
    /// <summary>
    /// Kept as text such as "02/08/2018", so comparing or sorting these dates needs a parse first.
    /// </summary>
    private string m_FechaInscripcion;
    private string m_FechaInicioActividades;
    private string m_EstadoContribuyente;
    private string m_CondicionContribuyente;
    private string m_DomicilioFiscal;
    /// <summary>
    /// This field, m_ComprobantesPago, m_SistemaEmisionComprobante and m_Padrones hold
    /// "&lt;tr&gt;&lt;td&gt;…&lt;/td&gt;&lt;/tr&gt;" rows, one per entry, not plain text.
    /// </summary>
    private string m_ActividadesEconomicas;
    private string m_ComprobantesPago;
    private string m_SistemaEmisionComprobante;
    private string m_AfiliadoPLEDesde;
    private string m_Padrones;

    /// <summary>
    /// Leaves every string null and TipoRespuesta 0 until the setters are called.
    /// </summary>
    public EnSUNAT() { }

    public int TipoRespuesta
    {
      get { return this.m_TipoRespuesta; }
      set { this.m_TipoRespuesta = value; }
    }

    public string MensajeRespuesta
    {
      get { return this.m_MensajeRespuesta; }
      set { this.m_MensajeRespuesta = value; }
    }

    public string RazonSocial
    {
      get { return this.m_RazonSocial; }
      set { this.m_RazonSocial = value; }
    }

    public string TipoContribuyente
    {
      get { return this.m_TipoContribuyente; }
      set { this.m_TipoContribuyente = value; }
    }

    public string NombreComercial
    {
      get { return this.m_NombreComercial; }
      set { this.m_NombreComercial = value; }
    }

    public string FechaInscripcion
    {
      get { return this.m_FechaInscripcion; }
      set { this.m_FechaInscripcion = value; }
    }

    public string FechaInicioActividades
    {
      get { return this.m_FechaInicioActividades; }
      set { this.m_FechaInicioActividades = value; }
    }

    public string EstadoContribuyente
    {
      get { return this.m_EstadoContribuyente; }
      set { this.m_EstadoContribuyente = value; }
    }

    public string CondicionContribuyente
    {
      get { return this.m_CondicionContribuyente; }
      set { this.m_CondicionContribuyente = value; }
    }

    public string DomicilioFiscal
    {
      get { return this.m_DomicilioFiscal; }
      set { this.m_DomicilioFiscal = value; }
    }

    public string ActividadesEconomicas
    {
      get { return this.m_ActividadesEconomicas; }
      set { this.m_ActividadesEconomicas = value; }
    }

    public string ComprobantesPago
    {
      get { return this.m_ComprobantesPago; }
      set { this.m_ComprobantesPago = value; }
    }

    public string SistemaEmisionComprobante
    {
      get { return this.m_SistemaEmisionComprobante; }
      set { this.m_SistemaEmisionComprobante = value; }
    }

    public string AfiliadoPLEDesde
    {
      get { return this.m_AfiliadoPLEDesde; }
      set { this.m_AfiliadoPLEDesde = value; }
    }

    public string Padrones
    {
      get { return this.m_Padrones; }
      set { this.m_Padrones = value; }
    }
  }
}
