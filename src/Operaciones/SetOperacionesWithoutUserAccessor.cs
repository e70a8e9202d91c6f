/*
 * Records an account movement without consulting a signed-in user; the caller's robotId is stored
 * as the registering user. Apart from that it uses the same empty-string check, "AC" status and
 * per-instance timestamp as SetOperaciones. It also offers the same signed balance calculation.
 */
using System;
using System.Collections.Generic;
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
    public class SetOperacionesWithoutUserAccessor
    { 
        private readonly DataContext _context;
        DateTime now = DateTime.Now;

        public SetOperacionesWithoutUserAccessor(DataContext context)
        {
            _context = context;
        }
        /// <summary>
        /// Unlike SetOperaciones, NumeroDocumentoContable must be supplied and TipoPago is never
        /// set, so it keeps its default.
        /// </summary>
        public bool CreateMovement(string IdUser, string Cuenta, int Code, decimal Valor, string NumeroTransaccion, int NumeroDocumentoContable, string robotId)
        {
            if (IdUser == "" || Cuenta == "")
            {
                return false;
            }
            var Movimientos = new CCTMovimiento
            {
                IdCliente = IdUser,
                Fecha = now,
                Cuenta = Cuenta,
                CodigoTipoTransaccion = Code,
                NumeroTransaccion = NumeroTransaccion == "" ? null : NumeroTransaccion,
                Valor = Valor,
                EstatusMovimiento = "AC",
                UsuarioRegistro = robotId,
                FechaRegistro = now,
                UsuarioAnulo = null,
                NumeroDeDocumentoContable = NumeroDocumentoContable
            };
            // AddRange with a single entity acts like Add. SaveChanges runs synchronously, and
            // true means at least one row was written.
            _context.CCTMovimiento.AddRange(Movimientos);
            return _context.SaveChanges() > 0 ? true : false;
        }
        public decimal CalculateCurrentBalance(decimal saldoActual, int operacion, decimal valor)
        {
            // Same arithmetic as SetOperaciones: 50 + (10 × 1) = 60, while operacion -1 would give
            // 40.
            return saldoActual + (valor * operacion);
        }
    }
}
