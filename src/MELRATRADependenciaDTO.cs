/*
 * Plain data holder: an int Id and two string fields, no logic.
 */
namespace Application
{
    public class MELRATRADependenciaDTO
    {
        public int Id { get; set; }
        public string Dependencia { get; set; }

        public string MELRATRAEntidadIdEntidad { get; set; }
    }
}
