/*
 * Enumerates JWT signing algorithm options: one RSA variant with SHA-256 and two HMAC variants.
 */
using System.Text.Json;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using RegistroHorario.Helpers;

namespace RegistroHorario.Conexion
{
    public enum JwtHashAlgorithm
    {
        RS256,
        HS384,
        HS512
    }
}
