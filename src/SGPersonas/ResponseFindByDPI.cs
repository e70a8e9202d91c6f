/*
 * Response shape pairing an Id and a Nombre with a list of CATEstudianteProceso entries.
 */
using System.Collections.Generic;
using Domain;

namespace Application.SGPersonas
{
    
    public class ResponseFindByDPI
    {
        public string Id { get; set; }
        public string Nombre { get; set; }
        public List<CATEstudianteProceso> Procesos { get; set; }
    }
}
