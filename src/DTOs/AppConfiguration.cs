/*
 * Holds five string settings with no defaults or checks, so any value left unset stays null.
 */
namespace Application.DTOs
{
    public class AppConfiguration
    {
        public string CyberSourceAPI { get; set; }
        public string IdenEmpresa { get; set; }
        public string TokenPG { get; set; }
        public string ApiPublicPG { get; set; }
        public string ApiSecretPG { get; set; }
    }
}
