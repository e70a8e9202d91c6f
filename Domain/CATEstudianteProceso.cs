/*
 * Associates a user id with a process name, keyed by Id.
 */
using System;

namespace Domain
{
    public class CATEstudianteProceso
    {
        public int Id { get; set; }
        public string AppUserId { get; set; }
        public string Proceso { get; set; }
    }
}
