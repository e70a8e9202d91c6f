/*
 * Row of the keyless VStudentsGrades view giving one student's course grade: four module scores,
 * attendance and complement, their TotalSum against TotalMax, and IsApproved. Every value comes
 * from the view; nothing in this class computes the sum or the approval.
 */
using System;

namespace Domain
{
    public class VStudentsGrade
    {
        public int CourseId { get; set; }
        public string CourseName { get; set; }
        public decimal TotalMax { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Catedratico_firstName { get; set; }
        public string Catedratico_lastName { get; set; }
        public DateTime FechaDeEmision { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public decimal ModuleI { get; set; }
        public decimal ModuleII { get; set; }
        public decimal ModuleIII { get; set; }
        public decimal ModuleIV { get; set; }
        public decimal Attendance { get; set; }
        public decimal Complement { get; set; }
        public decimal TotalSum { get; set; }
        public bool IsApproved { get; set; }
    }
}
