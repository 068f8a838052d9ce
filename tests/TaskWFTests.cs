using DemoFacture;
using DocuWare.Platform.ServerClient;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ListeTacheWF.Tests
{
    // Each test starts from the sample content of the DocuWare stand-in.
    public class TaskWFTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this copy runs before each one.
        /// Overwriting replaces any App_Data file that an earlier test changed by storing
        /// documents.
        /// </summary>
        public TaskWFTests()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(dir, "App_Data"));
            File.Copy(Path.Combine(dir, "DocuWare.xml"), Path.Combine(dir, "App_Data", "DocuWare.xml"), true);
        }

        /// <summary>
        /// First throws InvalidOperationException when no cabinet has the id, instead of giving
        /// null.
        /// </summary>
        static FileCabinet Cabinet(string id) =>
            Docuware.GetOrganization(Docuware.Connect()).GetFileCabinetsFromFilecabinetsRelation().FileCabinet.First(f => f.Id == id);

        /// <summary>
        /// Item holds a boxed int, string or DateTime. The object-array comparisons below therefore
        /// also compare types, so a boxed 1 and a boxed 1L are not equal.
        /// </summary>
        static object Field(Document document, string name) => document.Fields.First(f => f.FieldName == name).Item;

        [Fact]
        public void GetHistoryStoresOneRecordPerGeneralTaskAndASummary()
        {
            Assert.Null(new TaskWF().GetHistory(1, "Validation"));

            var records = Cabinet("historique").Documents;
            // Two task records plus one summary record give 3.
            Assert.Equal(3, records.Count);
            Assert.Equal(new object[] { 1, "Approve", "alice", new DateTime(2026, 1, 5, 9, 0, 0), new DateTime(2026, 1, 5, 10, 0, 0), "01:00:00" },
                new[] { "IDDOC", "NOM_DE_LA_TACHE", "VALIDEUR", "DATE_DE_DEBUT", "DATE_DE_FIN", "DUREE" }.Select(n => Field(records[0], n)));
            Assert.Equal(new object[] { "Sign", "bob", new DateTime(2026, 1, 5, 10, 30, 0), new DateTime(2026, 1, 5, 12, 30, 0), "02:00:00" },
                new[] { "NOM_DE_LA_TACHE", "VALIDEUR", "DATE_DE_DEBUT", "DATE_DE_FIN", "DUREE" }.Select(n => Field(records[1], n)));
            // The summary spans the whole instance, from 09:00 to 12:30, which is 03:30:00. That
            // includes the 30-minute gap between the tasks, which lasted 1 h and 2 h.
            Assert.Equal(new object[] { "Validation", new DateTime(2026, 1, 5, 12, 30, 0), "03:30:00", "a1b2c3d4-e5f6-4a7b-8c9d-0e1f2a3b4c5d" },
                new[] { "WFNAME", "DATE_DE_FIN", "DUREE", "WF_INSTANCEHISTORY_ID" }.Select(n => Field(records[2], n)));
        }

        [Fact]
        public void GetTasksDocLinksTheTaskOfTheDocument()
        {
            var link = new TaskWF().GetTasksDoc(1);

            Assert.StartsWith("http://localhost/DocuWare/Platform/WebClient/Integration?", link);
            Assert.Contains("p=LoadTask", link);
            // Both GUIDs must appear next to each other in this order, in default lowercase
            // hyphenated form, which EscapeDataString leaves unchanged.
            Assert.Contains("wfid=6f1a2b3c-4d5e-4f60-8172-93a4b5c6d7e8&wfiid=a1b2c3d4-e5f6-4a7b-8c9d-0e1f2a3b4c5d", link);
            Assert.Null(new TaskWF().GetTasksDoc(2));
        }

        [Fact]
        public void GetTasksWFLinksEachWorkflow()
        {
            var links = new TaskWF().GetTasksWF();

            Assert.Equal(2, links.Count);
            Assert.All(links, l => Assert.Contains("p=DownloadTask", l));
            // Checking links[1] makes this test depend on the order of the returned list.
            Assert.Contains("wfid=7e8d9c0b-1a2f-4e3d-9c4b-5a6f7e8d9c0b", links[1]);
        }

        [Fact]
        public void RunQueryFindsTheDocumentById()
        {
            var result = Docuware.RunQuery(Cabinet("factures").GetDialogFromSearchRelation(), "2");

            Assert.Equal(new[] { 2 }, result.Items.Select(d => d.Id));
        }

        [Fact]
        public void DownloadDocumentContentOfAQueryItemGivesTheFile()
        {
            var item = Docuware.RunQuery(Cabinet("factures").GetDialogFromSearchRelation(), "1").Items[0];

            var file = item.DownloadDocumentContent();

            Assert.Equal("Facture F-001", new StreamReader(file.Stream).ReadToEnd());
            // 13L is compared as a boxed long. "Facture F-001" has 13 single-byte characters.
            Assert.Equal(new object[] { "facture.txt", "text/plain", 13L }, new object[] { file.FileName, file.ContentType, file.ContentLength });
        }

        [Fact]
        public void EscapeSpecialSymbolsEscapesOnlyBareSymbols()
        {
            // Bare parentheses and quotes each gain one backslash, while "\(c\)", which is already
            // escaped, stays as it is instead of being doubled.
            Assert.Equal(@"\(a\) \""b\"" \(c\)", Docuware.EscapeSpecialSymbols(@"(a) ""b"" \(c\)"));
        }
    }
}
