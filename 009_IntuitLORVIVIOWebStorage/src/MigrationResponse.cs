/*
 * Holds one settable string, code, and has no other members.
 */
using System;

namespace Intuit.LORVIVIO.WebStorage
{
    public class MigrationResponse
    {
        public String code { get; set; }
    }
}
