// Stand-in for the Highrise API, so that the datasources can be run and tested without a Highrise
// account. It serves GET /companies.xml and /people.xml on https://localhost:443 from one XML file
// an endpoint in its data folder, 25 contacts from offset n, and answers 401 when the Basic user
// name is not its token.
using System.Text;
using System.Xml.Linq;

namespace BravaLor.Datasources.Highrise.Stubs
{
    public static class HighriseServer
    {
        /// <summary>
        /// Options: --data FOLDER (default: the sample data beside the program) and --token TOKEN
        /// (default: sample-token).
        /// </summary>
        public static void Main(string[] args) => Start(args).WaitForShutdown();

        public static WebApplication Start(params string[] Args)
        {
            var builder = WebApplication.CreateBuilder(Args);
            var data = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data");
            var token = builder.Configuration["token"] ?? "sample-token";
            builder.WebHost.UseUrls("https://localhost:443");
            var app = builder.Build();
            app.MapGet("/companies.xml", (HttpContext Context) => readPage(Context, data, token, "companies"));
            app.MapGet("/people.xml", (HttpContext Context) => readPage(Context, data, token, "people"));
            app.Start();
            return app;
        }

        private static IResult readPage(HttpContext Context, string DataFolder, string Token, string Endpoint)
        {
            if (userName(Context.Request.Headers.Authorization) != Token)
                return Results.Unauthorized();
            int.TryParse(Context.Request.Query["n"], out var offset);
            // The file is read on every request, so it may change while the server runs.
            var contacts = XDocument.Load(Path.Combine(DataFolder, Endpoint + ".xml")).Root;
            var page = new XElement(contacts.Name, contacts.Elements().Skip(offset).Take(25));
            return Results.Text(page.ToString(), "application/xml");
        }

        private static string userName(string Authorization)
        {
            if (Authorization?.StartsWith("Basic ") != true)
                return null;
            return Encoding.ASCII.GetString(Convert.FromBase64String(Authorization.Substring(6))).Split(':')[0];
        }
    }
}
