/*
 * License details: owner names, email, company, an identifier string, an optional expiry, a key
 * and an optional Edition, all open to the JSON helpers.
 */
using System;

namespace Evvavo.Data
{
    public class License : IJsonSerializable
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string Guid { get; set; }

        public DateTime? ExpiresAt { get; set; }

        public string Key { get; set; }

        public Edition? Code { get; set; }
    }
}
