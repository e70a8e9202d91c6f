/*
 * Row shape of the keyless ReportEnrollment view, listing one enrollment with its course, edition
 * and person fields. EF Core reads these rows but cannot save them, and its Id-like columns are
 * not keys.
 */
using System;

namespace Domain.Procedure
{
    public class ReportEnrollment
    {
        public int CourseId { get; set; }
        public int EnrollmentId { get; set; }
        public int ReportEnrollmentId { get; set; }
        public string Code { get; set; }
        public DateTime fechaini { get; set; }
        public string CodigoIns { get; set; }
        public string FullName { get; set; }
        public string LastName { get; set; }
        public string DPI { get; set; }
        public string CourseName { get; set; }
        public string NumberEdition { get; set; }
        public string Edition { get; set; }
        public DateTime FechaCreacion { get; set; }
    }
}
