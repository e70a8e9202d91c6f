using Domain;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Persistence;
using System.Linq;

namespace Application.SetQuery
{
    public class SetQuerys
    {
        private readonly DataContext _context;
        public SetQuerys(DataContext context)
        {
            _context = context;
        }

        public string getUserName(string userId)
        {
            var user = _context.Users.Find(userId);
            if(user != null){
                return user.UserName;
            }else{
                return null;
            }
        }

        public string getFullName(string userId)
        {
            var user = _context.SGPersona.Find(userId);
            if(user != null){
                return user.Nombres + ' ' + user.Apellidos;
            }else{
                return null;
            }
        }

        public string getTransactionName(int id)
        {
            var trans = _context.CCTTiposDeTransaccion.Where(x => x.CodigoTipoTransaccion == id).FirstOrDefault();
            if(trans != null){
                return trans.Descripcion;
            }else{
                return null;
            }
        }

        public bool findUser(string nit, string dpi)
        {
            var persona = _context.SGPersona.Where(x => x.NIT == nit).Where(x => x.DPI == dpi).FirstOrDefault();
            return persona != null ? true : false;
        }
    }
}
