namespace Application.ExternalServices.DTOs
{
    /// <summary>
    /// One row of a Moodle report, its six columns in order; column a holds several values
    /// separated by "&lt;/br&gt;".
    /// </summary>
    public class ReportRow<T1, T2, T3, T4, T5, T6>
    {
        public T1 a { get; set; }
        public T2 b { get; set; }
        public T3 c { get; set; }
        public T4 d { get; set; }
        public T5 e { get; set; }
        public T6 f { get; set; }
    }
}
