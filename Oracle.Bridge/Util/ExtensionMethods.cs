/*
 * Reads the whole HTTP request body as a string, using UTF-8 unless another encoding is given.
 * Disposing the reader also disposes the body stream, so the body cannot be read again afterwards.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Oracle.Bridge.Util
{
    public static class ExtensionMethods
    {
        public static async Task<string> GetRawBodyStringAsync(this HttpRequest request, Encoding encoding = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            using (var reader = new StreamReader(request.Body, encoding))
                return await reader.ReadToEndAsync();
        }
    }
}
