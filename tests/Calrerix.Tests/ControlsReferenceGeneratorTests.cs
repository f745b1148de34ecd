using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls.NDCode.Services;
using Calrerix.Studio.Core.Code;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// The service reference generator of the code component, fed with a WSDL served on the loopback.
    /// </summary>
    public class ControlsReferenceGeneratorTests
    {
        private const string Wsdl = @"<?xml version=""1.0"" encoding=""utf-8""?>
<wsdl:definitions xmlns:soap=""http://schemas.xmlsoap.org/wsdl/soap/"" xmlns:tns=""http://tempuri.org/calc"" xmlns:s=""http://www.w3.org/2001/XMLSchema"" xmlns:wsdl=""http://schemas.xmlsoap.org/wsdl/"" targetNamespace=""http://tempuri.org/calc"">
  <wsdl:types>
    <s:schema elementFormDefault=""qualified"" targetNamespace=""http://tempuri.org/calc"">
      <s:element name=""Add"">
        <s:complexType><s:sequence>
          <s:element minOccurs=""1"" maxOccurs=""1"" name=""a"" type=""s:int"" />
          <s:element minOccurs=""1"" maxOccurs=""1"" name=""b"" type=""s:int"" />
        </s:sequence></s:complexType>
      </s:element>
      <s:element name=""AddResponse"">
        <s:complexType><s:sequence>
          <s:element minOccurs=""1"" maxOccurs=""1"" name=""AddResult"" type=""s:int"" />
        </s:sequence></s:complexType>
      </s:element>
    </s:schema>
  </wsdl:types>
  <wsdl:message name=""AddSoapIn""><wsdl:part name=""parameters"" element=""tns:Add"" /></wsdl:message>
  <wsdl:message name=""AddSoapOut""><wsdl:part name=""parameters"" element=""tns:AddResponse"" /></wsdl:message>
  <wsdl:portType name=""CalculatorSoap"">
    <wsdl:operation name=""Add""><wsdl:input message=""tns:AddSoapIn"" /><wsdl:output message=""tns:AddSoapOut"" /></wsdl:operation>
  </wsdl:portType>
  <wsdl:binding name=""CalculatorSoap"" type=""tns:CalculatorSoap"">
    <soap:binding transport=""http://schemas.xmlsoap.org/soap/http"" />
    <wsdl:operation name=""Add"">
      <soap:operation soapAction=""http://tempuri.org/calc/Add"" style=""document"" />
      <wsdl:input><soap:body use=""literal"" /></wsdl:input>
      <wsdl:output><soap:body use=""literal"" /></wsdl:output>
    </wsdl:operation>
  </wsdl:binding>
  <wsdl:service name=""Calculator"">
    <wsdl:port name=""CalculatorSoap"" binding=""tns:CalculatorSoap"">
      <soap:address location=""{0}"" />
    </wsdl:port>
  </wsdl:service>
</wsdl:definitions>";

        /// <summary>
        /// Serves one document as /calc.asmx?wsdl on 127.0.0.1 until disposed; anything else is not found.
        /// </summary>
        private sealed class WsdlServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly string _document;

            public WsdlServer(string documentFormat)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                Url = string.Format("http://127.0.0.1:{0}/calc.asmx", port);
                _document = documentFormat.Replace("{0}", Url);
                _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                _listener.Start();
                Task.Run(() => Serve());
            }

            public string Url { get; private set; }

            public int Requests;

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }

                    Interlocked.Increment(ref Requests);
                    bool isWsdl = context.Request.Url.AbsolutePath == "/calc.asmx" && string.Equals(context.Request.Url.Query, "?wsdl", StringComparison.OrdinalIgnoreCase);
                    string text = isWsdl ? _document : "<html><body>not here</body></html>";
                    string contentType = isWsdl ? "text/xml; charset=utf-8" : "text/html";
                    if (isWsdl && context.Request.HttpMethod == "POST")
                    {
                        // Mono's MetadataExchangeClient asks with a WS-Transfer Get even in HttpGet mode
                        // (.NET sends a plain GET): answer it with the same document in a metadata section
                        text = MexResponse(_document);
                        contentType = "application/soap+xml; charset=utf-8";
                    }
                    byte[] body = Encoding.UTF8.GetBytes(text);
                    context.Response.StatusCode = isWsdl ? 200 : 404;
                    context.Response.ContentType = contentType;
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }

            private static string MexResponse(string wsdl)
            {
                return "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">"
                    + "<s:Header><a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2004/09/transfer/GetResponse</a:Action></s:Header>"
                    + "<s:Body><wsx:Metadata xmlns:wsx=\"http://schemas.xmlsoap.org/ws/2004/09/mex\">"
                    + "<wsx:MetadataSection Dialect=\"http://schemas.xmlsoap.org/wsdl/\">"
                    + wsdl.Substring(wsdl.IndexOf("<wsdl:definitions", StringComparison.Ordinal))
                    + "</wsx:MetadataSection></wsx:Metadata></s:Body></s:Envelope>";
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        /// <summary>
        /// The client base class the generated WCF clients of WPF forms derive from (it comes with the form
        /// runtime): only the members the generated code uses.
        /// </summary>
        private const string RuntimeClientBase = @"namespace Calrerix.Forms.Render.Services
{
    public class ClientBase<TChannel> where TChannel : class
    {
        protected ClientBase(string serviceUrl) { }
        protected ClientBase(string serviceUrl, System.ServiceModel.BasicHttpSecurityMode securityMode) { }
        protected TChannel Channel { get { return null; } }
    }
}";

        private static void AssertCompiles(params string[] sources)
        {
            var references = new[] { typeof(object), typeof(Uri), typeof(System.Xml.XmlDocument), typeof(System.Web.Services.Protocols.SoapHttpClientProtocol),
                                     typeof(System.ServiceModel.BasicHttpBinding), typeof(System.Runtime.Serialization.DataContractAttribute) }
                .Select(t => MetadataReference.CreateFromFile(t.Assembly.Location));
            var compilation = CSharpCompilation.Create("ServiceClient", sources.Select(c => CSharpSyntaxTree.ParseText(c)), references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            Assert.Empty(compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.ToString()));
        }

        private static void AssertOurHeader(string code)
        {
            // the generator's own header comment is replaced by ours (with the version)
            Assert.StartsWith("//----", code);
            Assert.Contains("version " + typeof(ReferenceGenerator).Assembly.GetName().Version, code);
            Assert.Single(code.Split('\n').Where(l => l.Contains("<auto-generated>")));
        }

        [Fact]
        public void WebReferenceFromServedWsdlIsClientCodeThatCompiles()
        {
            using (var server = new WsdlServer(Wsdl))
            {
                string code = new ReferenceGenerator().GenerateWebReference(server.Url, "Soap", true, "Demo.Services");

                AssertOurHeader(code);

                // the code model finds the client class in the asked namespace, and the code compiles
                var model = new CSharpCodeModel(code, ECodeFramework.WPF);
                Assert.Empty(model.SyntaxRoot.GetDiagnostics());
                var client = model.FindClass("Calculator", "Demo.Services");
                Assert.NotNull(client);
                Assert.Contains("SoapHttpClientProtocol", client.BaseList.ToString());
                AssertCompiles(code);
            }
        }

        [Fact]
        public void WcfClientOfWpfFormsDerivesFromTheRuntimeClientBaseAndCompiles()
        {
            using (var server = new WsdlServer(Wsdl))
            {
                string code = new ReferenceGenerator().Generate(server.Url, "Demo.Services", false);

                AssertOurHeader(code);
                var model = new CSharpCodeModel(code, ECodeFramework.WPF);
                var client = model.FindClass("CalculatorSoapClient", "Demo.Services");
                Assert.Equal("Calrerix.Forms.Render.Services.ClientBase<CalculatorSoap>, CalculatorSoap", client.BaseList.Types.ToString());
                // the default constructor is bound to the service address; the attributes are gone
                Assert.Contains("this(\"" + server.Url + "\")", client.ToString());
                Assert.Empty(client.AttributeLists);
                // data contracts notify their changes
                var dataContract = model.SyntaxRoot.DescendantNodes().OfType<ClassDeclarationSyntax>().Single(c => c.Identifier.Text == "AddResponse");
                Assert.Contains("INotifyPropertyChanged", dataContract.BaseList.ToString());
                AssertCompiles(code, RuntimeClientBase);
            }
        }

        [Fact]
        public void WcfClientOfSilverlightFormsKeepsOnlyAsynchronousMethods()
        {
            using (var server = new WsdlServer(Wsdl))
            {
                string code = new ReferenceGenerator().Generate(server.Url, "Demo.Services", true);

                var model = new CSharpCodeModel(code, ECodeFramework.Silverlight);
                var contract = model.SyntaxRoot.DescendantNodes().OfType<InterfaceDeclarationSyntax>().Single();
                Assert.Equal(new[] { "BeginAdd", "EndAdd" }, contract.Members.OfType<MethodDeclarationSyntax>().Select(m => m.Identifier.Text));
                var client = model.FindClass("CalculatorSoapClient", "Demo.Services");
                Assert.StartsWith("Calrerix.Forms.Silverlight.Render.Services.ClientBase<", client.BaseList.Types.First().ToString());
                Assert.DoesNotContain(client.Members.OfType<MethodDeclarationSyntax>(), m => m.Identifier.Text == "Add");
            }
        }

        [Fact]
        public void WcfClientFromAnAddressThatAlreadyAsksForTheWsdl()
        {
            using (var server = new WsdlServer(Wsdl))
            {
                // the address as a browser shows it: the query is not asked for a second time
                string code = new ReferenceGenerator().Generate(server.Url + "?wsdl", "Demo.Services", false);

                Assert.NotNull(new CSharpCodeModel(code, ECodeFramework.WPF).FindClass("CalculatorSoapClient", "Demo.Services"));
            }
        }

        [Fact]
        public void WebReferenceFromAnAddressWithoutServiceDescriptionFails()
        {
            using (var server = new WsdlServer("<definitions/>"))
            {
                // not a WSDL document: the generator reports it instead of producing code
                Assert.ThrowsAny<InvalidOperationException>(() => new ReferenceGenerator().GenerateWebReference(server.Url, "Soap", true, "Demo.Services"));
                Assert.Equal(1, server.Requests);
            }
        }

        [Fact]
        public void WcfClientFromAnAddressWithoutMetadataFails()
        {
            using (var server = new WsdlServer(Wsdl))
            {
                Assert.ThrowsAny<InvalidOperationException>(() => new ReferenceGenerator().Generate(server.Url.Replace("calc.asmx", "missing/"), "Demo.Services", false));
            }
        }
    }
}
