namespace Application.CuentaCorriente.Inscriptions
{
    /// <summary>
    /// The search text of InscriptionReport; an empty text returns the whole report.
    /// </summary>
    public class BusquedaInscripcion
    {
        public string iconsulta { get; set; } = "";
    }
}
