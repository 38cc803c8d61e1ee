// Stand-in for the platform's synchronous HttpContent.ReadAsByteArray, which the app calls on the real System.Net.Http.
namespace System.Net.Http
{
    public static class HttpContentExtensions
    {
        public static byte[] ReadAsByteArray(this HttpContent content)
        {
            return content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
        }
    }
}
