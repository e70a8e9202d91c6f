namespace Application.CCTMovimientos
{
    /// <summary>
    /// The filter of ListByDateRange: dates as "dd/MM/yyyy", the account type's and the movement
    /// type's descriptions; an empty text leaves that filter out.
    /// </summary>
    public class QueryListByDateRange
    {
        public string FechaInicial { get; set; } = "";
        public string FechaFinal { get; set; } = "";
        public string TipoCuenta { get; set; } = "";
        public string TipoMovimiento { get; set; } = "";
    }
}
