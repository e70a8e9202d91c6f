namespace Application.TranslateHelpers
{
    /// <summary>
    /// The text of a state number.
    /// </summary>
    public static class TranslateEstado
    {
        // An exemption is pending (0), approved (1) or rejected (-1).
        public static string Exoneracion(int estado)
        {
            switch (estado)
            {
                case 0: return "Pendiente";
                case 1: return "Aprobada";
                case -1: return "Rechazada";
                default: return estado.ToString();
            }
        }
    }
}
