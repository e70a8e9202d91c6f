/*
 * Records account movements (CCTMovimiento) for the signed-in user and does the balance arithmetic
 * around them. CreateMovement checks its inputs and the current user, then inserts a movement with
 * status "AC" and saves synchronously. getOperacion reads a transaction type's Operacion value,
 * which CalculateCurrentBalance uses as a multiplier. Every movement uses a timestamp fixed when
 * the instance is created.
 */
using System;
using System.Data;
using System.Linq;
using AutoMapper;
using Application.Interfaces;
using Application.Core;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Channels;

namespace Application.Operaciones
{
    public class SetOperaciones
    { 
        private readonly DataContext _context;
        private readonly IUserAccessor _userAccessor;
        /// <summary>
        /// This is captured once per instance in local time, so every movement created through one
        /// instance gets the same Fecha and FechaRegistro.
        /// </summary>
        DateTime now = DateTime.Now;

        public SetOperaciones(DataContext context, IUserAccessor userAccessor)
        {
            _context = context;
            _userAccessor = userAccessor;
        }

        /// <summary>
        /// Finds the user whose UserName equals the name IUserAccessor reports, and returns null
        /// when none matches.
        /// </summary>
        public AppUser userHasActiveSession()
        {
            return _context.Users.FirstOrDefault(x => x.UserName == _userAccessor.GetUsername());
        }
        public bool CreateMovement(string IdUser, string Cuenta,   int Code ,decimal Valor,string NumeroTransaccion,int NumeroDocumentoContable = 0, int TipoPago=0)
        {
            // Only empty strings are rejected here; null arguments pass this check.
            if(IdUser=="" || Cuenta == "")
            {
                return false;
            }
            // This check runs one query, and the UsuarioRegistro assignment below calls
            // userHasActiveSession again, which runs a second query.
            if(userHasActiveSession() == null)
            {
                return false;
            }
            var Movimientos = new CCTMovimiento
            {
                IdCliente = IdUser,
                Fecha = now,
                Cuenta = Cuenta,
                CodigoTipoTransaccion = Code,
                NumeroTransaccion =NumeroTransaccion == "" ? null : NumeroTransaccion,
                Valor = Valor,
                EstatusMovimiento = "AC",
                UsuarioRegistro = userHasActiveSession().Id,
                FechaRegistro = now,
                UsuarioAnulo = null,
                NumeroDeDocumentoContable = NumeroDocumentoContable,
                TipoPago = TipoPago
            };
            _context.CCTMovimiento.Add(Movimientos);
            // Returns true when at least one row was written.
            return _context.SaveChanges()>0 ? true : false;
        }  
        /// <summary>
        /// operacion works as a sign: saldoActual 100, valor 20 and operacion -1 give 80, and
        /// operacion 0 leaves the balance unchanged.
        /// </summary>
        public decimal CalculateCurrentBalance(decimal saldoActual,int operacion ,decimal valor)
        {
            return saldoActual + (valor*operacion);
        }
        public int getOperacion(int numberTransaction)
        {
            var tipoTransaccion = _context.CCTTiposDeTransaccion.Where(x => x.CodigoTipoTransaccion == numberTransaction).FirstOrDefault();
            if(tipoTransaccion!=null)
            {
                // An unknown transaction code falls through to 0, which turns
                // CalculateCurrentBalance into a no-op.
                return Convert.ToInt32(tipoTransaccion.Operacion);
            }
            return 0;
        }
    }
}
