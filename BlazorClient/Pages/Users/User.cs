/*
 * Holds a user's id, inventory text, email and integer Gil value.
 */
using System;

namespace BlazorClient.Pages.Users
{
    public class User
    {
        public Guid Id { get; set; }
        public string Inventory { get; set; }
        public string Email { get; set; }
        public int Gil { get; set; }
    }
}
