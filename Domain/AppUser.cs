/*
 * Extends the Identity user with profile text fields and a photo list. Fotos starts as an empty
 * list, so photos can be added without a null check.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity;

namespace Domain
{
    public class AppUser : IdentityUser
    {
        public string DisplayName { get; set; }
        public string Bio { get; set; }
        public string CUI { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Location { get; set; }
        public string Photo { get; set; }
        public ICollection<Foto> Fotos { get; set; } = new List<Foto>();
    }
}
