/*
 * Writes generated companies and people XML into a new temp folder and starts HighriseServer on
 * that folder with a known token. ReadTests shares this fixture through IClassFixture. Tests may
 * rewrite an endpoint's file through WriteContacts; the server reloads its file on each request.
 * Dispose stops the server and then deletes the folder.
 */
using BravaLor.Datasources.Highrise.Stubs;
using Microsoft.AspNetCore.Builder;

namespace BravaLor.Datasources.Highrise.Tests
{
    /// <summary>
    /// One stand-in server for all reading tests, with 3 companies (with 0, 1 and 2 numbers) and 27
    /// people over two pages (one number each but the first, the last with no first name).
    /// </summary>
    public class HighriseServerFixture : IDisposable
    {
        /// <summary>
        /// Must equal the token in ReadTests' settings, because the server compares it with the
        /// Basic user name.
        /// </summary>
        public const string Token = "test-token";
        public readonly string DataFolder = Directory.CreateTempSubdirectory().FullName;
        private readonly WebApplication _server;

        public HighriseServerFixture()
        {
            // Company i gets i-1 numbers, so companies 1, 2 and 3 have 0, 1 and 2 numbers, which
            // makes 3 numbers.
            WriteContacts("companies", Enumerable.Range(1, 3).Select(i => $"<company><id>{i}</id><name>Company {i}</name>{phoneNumbers(i - 1)}</company>"));
            // Person i has id 100+i (101 to 127); person 1 has no number, and person 27 has an
            // empty first name.
            WriteContacts("people", Enumerable.Range(1, 27).Select(i =>
                $"<person><id>{100 + i}</id><first-name>{(i < 27 ? "First" : "")}</first-name><last-name>Last {i}</last-name>{phoneNumbers(i > 1 ? 1 : 0)}</person>"));
            _server = HighriseServer.Start("--data", DataFolder, "--token", Token);
        }

        public void WriteContacts(string Endpoint, IEnumerable<string> Contacts)
        {
            // The root element takes the endpoint's name; no contacts give an empty root such as
            // <companies></companies>.
            File.WriteAllText(Path.Combine(DataFolder, Endpoint + ".xml"), $"<{Endpoint}>{string.Concat(Contacts)}</{Endpoint}>");
        }

        private static string phoneNumbers(int Count)
        {
            // Numbers run "+49 30 123451", "+49 30 123452" under labels "Work 1", "Work 2". With
            // Count 0, an empty phone-numbers element is still written.
            var numbers = Enumerable.Range(1, Count).Select(i => $"<phone-number><location>Work {i}</location><number>+49 30 12345{i}</number></phone-number>");
            return $"<contact-data><phone-numbers>{string.Concat(numbers)}</phone-numbers></contact-data>";
        }

        public void Dispose()
        {
            _server.StopAsync().Wait();
            // Deleted only after the server stops, so no request still reads the files.
            Directory.Delete(DataFolder, true);
        }
    }
}
