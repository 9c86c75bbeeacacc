/*
 * Offers exactly two method instances, since the constructor is private; IsMatch upper-cases its
 * argument, so "post" matches Post, and a null argument throws.
 */
namespace Calmeno.Browser
{
    public class HttpMethod
    {
        public static readonly HttpMethod Post = new HttpMethod { Name = "POST" };
        public static readonly HttpMethod Get = new HttpMethod { Name = "GET" };

        private HttpMethod(){}
                   
        public string Name { get; private set; }

        public bool IsMatch(string methodName)
        {
            return methodName.ToUpper() == Name;
        }
    }
}
