namespace Application.CuentaCorriente.CCTMovimiento
{
    /// <summary>
    /// The filter of ReportByString: an optional date range and an optional search text; an empty
    /// text leaves that filter out.
    /// </summary>
    public class QueryDataResultado
    {
        public string FechaInicial { get; set; } = "";
        public string FechaFinal { get; set; } = "";
        public string Cadena { get; set; } = "";
    }
}
