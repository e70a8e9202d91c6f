/*
 * Defines the shape of a balance report. ResponseBalance holds the date, time, record count and
 * overall debit and credit totals, split into BalanceByType groups per account type. Each group
 * has its own totals and a list of BalanceDetalle lines per person. The ReportBalance query
 * carries a search value and asks for a list of these responses, and its partial handler keeps the
 * DataContext it is given.
 */
using Application.Core;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Collections.Generic;

namespace Application.CCTCuentas
{
    public class BalanceDetalle
    {
        public string DPI { get; set; }
        public string Nombre { get; set; }
        public decimal Debito { get; set; }
        public decimal Credito { get; set; }
        public string Descripcion { get; set; }
    }
    public class BalanceByType
    {
        public string TipoDeCuenta { get; set; }
        public decimal TotalDebito { get; set; }
        public decimal TotalCredito { get; set; }
        public List<BalanceDetalle> balanceDetalle { get; set; }
    }
    public class ResponseBalance
    {
        /// <summary>
        /// Date and time are kept as strings, so their format is chosen wherever the report is
        /// filled.
        /// </summary>
        public string Fecha { get; set; }
        public string Hora { get; set; }
        public int NumeroDeRegistros { get; set; }
        public decimal SaldoTotalDebito { get; set; }
        public decimal SaldoTotalCredito { get; set; }
        public List<BalanceByType> BalancesByType { get; set; }
       
        

    }
    public partial class ReportBalance
    {
        public class Query : IRequest<Result<List<ResponseBalance>>>
        {
            public string ValorBusqueda { get; set; }

        }
        public partial class Handler : IRequestHandler<Query, Result<List<ResponseBalance>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }
        }
    }
}
