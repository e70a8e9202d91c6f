/*
 * Declares an empty public class under Application.Utility with no members.
 */
using System.Data.Common;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using Application.DTOs;

namespace Application.Utility {
    public class ConvertStrToInt {
        
    }
}
