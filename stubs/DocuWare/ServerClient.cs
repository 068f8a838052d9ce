// Stand-in for the DocuWare Platform .NET client and the DocuWare server together: the server's content is
// App_Data/DocuWare.xml under the application's base directory, read when a connection is created and written back
// when a document is stored. Only the members that the web service calls.
using DocuWare.Platform.ServerClient.Extensions;
using DocuWare.Services.Http;
using DocuWare.Web.Schema.Dialogs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace DocuWare.Platform.ServerClient
{
    [XmlRoot("DocuWare")]
    public class ServiceConnection
    {
        static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ServiceConnection));
        static string ContentPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "DocuWare.xml");

        public string Login { get; set; }
        public string Password { get; set; }
        public List<Organization> Organizations { get; set; } = new List<Organization>();
        [XmlIgnore] public HttpClient HttpClient { get; private set; }

        public static ServiceConnection Create(Uri serviceUri, string userName, string password)
        {
            ServiceConnection connection;
            using (var reader = File.OpenRead(ContentPath))
                connection = (ServiceConnection)Serializer.Deserialize(reader);
            // Credentials are checked here by plain comparison with the Login and Password
            // elements of the file, and a mismatch throws UnauthorizedAccessException. The real
            // client instead logs on through the DocuWare server's web API.
            if (connection.Login != userName || connection.Password != password)
                throw new UnauthorizedAccessException("Login or password refused");
            connection.HttpClient = new HttpClient { BaseAddress = serviceUri };
            foreach (var fileCabinet in connection.Organizations.SelectMany(o => o.FileCabinets.FileCabinet))
                fileCabinet.Connection = connection;
            return connection;
        }

        internal void Save()
        {
            using (var writer = File.Create(ContentPath))
                Serializer.Serialize(writer, this);
        }

        public Task<Document> GetFromDocumentForDocumentAsync(int documentId, string fileCabinetId)
        {
            var fileCabinet = Organizations.SelectMany(o => o.FileCabinets.FileCabinet).First(f => f.Id == fileCabinetId);
            return Task.FromResult(fileCabinet.GetDocument(documentId));
        }
    }

    public class Organization
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public Workflows Workflows { get; set; } = new Workflows();
        public FileCabinets FileCabinets { get; set; } = new FileCabinets();

        public Workflows GetWorkflowsFromWorkflowsRelation() => Workflows;
        public FileCabinets GetFileCabinetsFromFilecabinetsRelation() => FileCabinets;
    }

    public class Workflows
    {
        [XmlElement] public List<Workflow> Workflow { get; set; } = new List<Workflow>();
    }

    public class Workflow
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public WorkflowTasks Tasks { get; set; } = new WorkflowTasks();

        public WorkflowTasks GetWorkflowTasksFromTasksRelation() => Tasks;
    }

    public class WorkflowTasks
    {
        [XmlElement] public List<WorkflowTask> Task { get; set; } = new List<WorkflowTask>();
    }

    public class WorkflowTask
    {
        public int DocId { get; set; }
        public string InstanceId { get; set; }
    }

    public class FileCabinets
    {
        [XmlElement] public List<FileCabinet> FileCabinet { get; set; } = new List<FileCabinet>();
    }

    public class FileCabinet
    {
        internal ServiceConnection Connection;

        public string Id { get; set; }
        public List<Document> Documents { get; set; } = new List<Document>();

        public Document PostToDocumentsRelationForDocument(Document document)
        {
            var stored = new Document
            {
                Id = Documents.Select(d => d.Id).DefaultIfEmpty().Max() + 1,
                Fields = document.Fields.ToList()
            };
            Documents.Add(stored);
            Connection.Save();
            return stored;
        }

        public Dialog GetDialogFromSearchRelation() => new Dialog { Query = new DialogQuery { FileCabinet = this } };

        internal Document GetDocument(int documentId)
        {
            var document = Documents.First(d => d.Id == documentId);
            document.FileCabinet = this;
            document.FileDownloadRelationLink = $"/FileCabinets/{Id}/Documents/{documentId}/FileDownload";
            return document;
        }
    }

    public class Document
    {
        internal FileCabinet FileCabinet;

        public int Id { get; set; }
        public List<DocumentIndexField> Fields { get; set; } = new List<DocumentIndexField>();
        public DocumentFile File { get; set; }
        public WorkflowHistory WorkflowHistory { get; set; }
        [XmlIgnore] public string FileDownloadRelationLink { get; internal set; }

        public WorkflowHistory GetWorkflowDocumentHistoryFromWorkflowHistoryRelation() => WorkflowHistory;
        public Document GetDocumentFromSelfRelation() => FileCabinet.GetDocument(Id);

        public Task<DeserializedHttpResponse<Stream>> PostToFileDownloadRelationForStreamAsync(FileDownload fileDownload)
        {
            var content = new ByteArrayContent(File.Data);
            content.Headers.ContentType = new MediaTypeHeaderValue(File.ContentType);
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = File.Name };
            // The FileDownload argument is ignored: the stored bytes come back unchanged with the
            // stored name and content type. The real server uses TargetFileType and
            // KeepAnnotations to decide the format it returns.
            return Task.FromResult(new DeserializedHttpResponse<Stream> { Content = new MemoryStream(File.Data), ContentHeaders = content.Headers });
        }
    }

    public class DocumentFile
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public byte[] Data { get; set; }
    }

    public class DocumentIndexField
    {
        public string FieldName { get; set; }
        [XmlElement("Int", typeof(int)), XmlElement("String", typeof(string)), XmlElement("Date", typeof(DateTime))]
        public object Item { get; set; }

        public static DocumentIndexField Create(string fieldName, object value) => new DocumentIndexField { FieldName = fieldName, Item = value };
    }

    public class WorkflowHistory
    {
        [XmlElement] public List<WorkflowInstanceHistory> InstanceHistory { get; set; } = new List<WorkflowInstanceHistory>();
    }

    public class WorkflowInstanceHistory
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<HistoryStep> HistorySteps { get; set; } = new List<HistoryStep>();

        public WorkflowInstanceHistory GetInstanceHistoryFromSelfRelation() => this;
    }

    public class HistoryStep
    {
        public DateTime StepDate { get; set; }
        public string ActivityType { get; set; }
        public string ActivityName { get; set; }
        public HistoryStepInfo Info { get; set; }
    }

    public class HistoryStepInfo
    {
        [XmlElement("Decision", typeof(DecisionHistoryStep))]
        public object Item { get; set; }
    }

    public class DecisionHistoryStep
    {
        public string UserName { get; set; }
    }

    public class Dialog
    {
        public DialogQuery Query { get; internal set; }
    }

    public class DialogQuery
    {
        internal FileCabinet FileCabinet;

        public DocumentsQueryResult PostToDialogExpressionRelationForDocumentsQueryResult(DialogExpression expression)
        {
            // Conditions match only by exact equality with the field's invariant-culture text, or
            // with the document ID for DWDOCID, so the wildcards that the real DocuWare search
            // accepts are not supported here.
            Func<Document, DialogExpressionCondition, bool> matches = (d, c) => c.Value == (c.DBName == "DWDOCID"
                ? d.Id.ToString(CultureInfo.InvariantCulture)
                : Convert.ToString(d.Fields.FirstOrDefault(f => f.FieldName == c.DBName)?.Item, CultureInfo.InvariantCulture));
            var items = FileCabinet.Documents.Where(d => expression.Operation == DialogExpressionOperation.Or
                ? expression.Condition.Any(c => matches(d, c))
                : expression.Condition.All(c => matches(d, c)));
            return new DocumentsQueryResult { Items = items.Select(d => new Document { Id = d.Id, Fields = d.Fields, FileCabinet = FileCabinet }).ToList() };
        }
    }

    public class DocumentsQueryResult
    {
        public List<Document> Items { get; set; }
    }

    public class FileDownloadBase
    {
        public FileDownloadType TargetFileType { get; set; }
        public bool KeepAnnotations { get; set; }
    }

    public class FileDownload : FileDownloadBase
    {
    }

    public enum FileDownloadType
    {
        Auto
    }
}

namespace DocuWare.Platform.ServerClient.Extensions
{
    public class DialogExpressionCondition
    {
        public string DBName { get; set; }
        public string Value { get; set; }

        public static DialogExpressionCondition Create(string dbName, string value) => new DialogExpressionCondition { DBName = dbName, Value = value };
    }
}

namespace DocuWare.Services.Http
{
    public class DeserializedHttpResponse<T>
    {
        public T Content { get; set; }
        public HttpContentHeaders ContentHeaders { get; set; }
    }
}

namespace DocuWare.Web.Schema.Dialogs
{
    public class DialogExpression
    {
        public DialogExpressionOperation Operation { get; set; }
        public List<DialogExpressionCondition> Condition { get; set; }
    }

    public enum DialogExpressionOperation
    {
        And,
        Or
    }
}
