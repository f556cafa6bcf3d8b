// Stand-in for Unity.Netcode.NotServerException: thrown when a client reads what only the server knows.
using System;

namespace Unity.Netcode
{
    public class NotServerException : Exception
    {
        public NotServerException(string message) : base(message) { }
    }
}
