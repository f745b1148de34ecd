/*
 * Checks the Form Server REST payloads in both directions without the REST clients. Data objects
 * are turned into REST models with ToRest and written by JsonConvert, and server replies are read
 * by ReadAsClient and turned back with FromRest. Outgoing tests parse the written text into a
 * JObject or compare it as an exact string, while incoming tests feed literal JSON.
 * LanguageStructure, a bad target-system Uid and HttpExtensions.EnsureSuccess are covered as edge
 * and failure cases. Newtonsoft types are reached through the extern alias, so they come from that
 * aliased assembly reference.
 */
extern alias newtonsoft;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using Calrerix.Forms.Render.FormServer.Data;
using Calrerix.Forms.Render.FormServer.Services;
using Calrerix.Forms.Render.FormServer.Services.REST.Models;
using newtonsoft::Newtonsoft.Json;
using newtonsoft::Newtonsoft.Json.Linq;
using Xunit;
using MappingTargetSystem = Calrerix.Forms.Render.FormServer.Data.MappingTargetSystem;

namespace Calrerix.Tests
{
    /// <summary>
    /// The Form Server REST data as the REST clients write it (JsonConvert.SerializeObject, RESTClientBase.ToJsonContent)
    /// and read it (JsonSerializer over the response stream, RESTClientBase.GetJsonAsync / PostJsonAsync).
    /// The clients themselves hold a WPF Window field and cannot load under Mono.
    /// </summary>
    public class FormsJsonTests
    {
        /// <summary>
        /// Fixed Guids shared by the tests; FolderUid's value is also used as the template Uid in
        /// the reply test, so the equality there checks the template's Uid.
        /// </summary>
        private static readonly Guid FolderUid = new Guid("6f9619ff-8b86-d011-b42d-00cf4fc964ff");
        private static readonly Guid TargetUid = new Guid("0b5d6a3e-2c41-4f2b-9c55-3a0c1e9e7d10");

        /// <summary>
        /// Reads with a default JsonSerializer over a JsonTextReader rather than
        /// JsonConvert.DeserializeObject, matching how the clients read the response stream, so the
        /// serializer's default settings apply. An empty string goes the same way, and the
        /// empty-reply test needs the read plus FromRest to yield null, not throw.
        /// </summary>
        private static T ReadAsClient<T>(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
                return JsonSerializer.Create().Deserialize<T>(reader);
        }

        [Fact]
        public void TemplateIsSentWithLocalizationsResourcesAndMapping()
        {
            // Uid and Version are not set here; the assertions below check how those unset values
            // are written.
            var template = new Template
            {
                Name = "Form A",
                Data = "<Canvas/>",
                FolderUid = FolderUid,
                Label = "v1",
                Description = "d",
                DataMappings = new List<TemplateDataMapping>
                {
                    new TemplateDataMapping { XmlMappingData = "<map/>", TargetSystem = new MappingTargetSystem { Uid = TargetUid, Name = "Default" } }
                },
                Localizations = new List<TemplateLocalization> { new TemplateLocalization { Language = "de-DE", XmlData = "<loc/>" } },
                Resources = new List<TemplateResource>
                {
                    new TemplateResource
                    {
                        Data = new byte[] { 1, 2, 3 }, ContentType = "image/png", FileName = "a.png", Language = "de-DE",
                        TimeStamp = new DateTime(2026, 12, 18, 10, 18, 10, 79, DateTimeKind.Utc)
                    }
                }
            };

            // The text is parsed back into a JObject so each field is checked by the name the
            // server reads, such as XmlData for Data and ResourceData for a resource's bytes.
            var json = JObject.Parse(JsonConvert.SerializeObject(template.ToRest()));

            // An unset Uid is sent as Guid.Empty text rather than left out, while the unset
            // Version goes as an explicit JSON null.
            Assert.Equal(Guid.Empty.ToString(), (string)json["Uid"]);
            Assert.Equal("<Canvas/>", (string)json["XmlData"]);
            Assert.Equal(FolderUid.ToString(), (string)json["FolderUid"]);
            Assert.Equal(JTokenType.Null, json["Version"].Type);
            Assert.Equal("<map/>", (string)json["DataMappings"][0]["XmlMappingData"]);
            Assert.Equal(TargetUid.ToString(), (string)json["DataMappings"][0]["TargetSystem"]["Uid"]);
            // A localization's language string becomes an object; its Culture member carries the
            // code given here.
            Assert.Equal("de-DE", (string)json["Localizations"][0]["Language"]["Culture"]);
            Assert.Equal("<loc/>", (string)json["Localizations"][0]["XmlData"]);
            // Resource bytes { 1, 2, 3 } are written as base64 text, which is AQID, and the
            // resource Language becomes an object like the localization one.
            Assert.Equal("AQID", (string)json["Resources"][0]["ResourceData"]);
            Assert.Equal("de-DE", (string)json["Resources"][0]["Language"]["Culture"]);
            // JObject.Parse can turn ISO date text into a date token, so the token is written back
            // as JSON and its quotes are trimmed; the expected text needs the milliseconds and the
            // trailing Z for UTC to survive.
            Assert.Equal("2026-12-18T10:18:10.079Z", json["Resources"][0]["Timestamp"].ToString(Formatting.None).Trim('"'));
        }

        [Fact]
        public void TemplateIsReadFromTheServerReply()
        {
            // A reply in the server's shape with a null FolderUid, extra members such as Metadata
            // and the language Name fields that are not checked, and no pages member.
            const string reply = @"{""Uid"":""6f9619ff-8b86-d011-b42d-00cf4fc964ff"",""Name"":""Form A"",""XmlData"":""<Canvas/>"",
                ""FolderUid"":null,""Version"":3,""Label"":""v1"",""State"":1,""Description"":""d"",""ViewName"":""Mobile"",
                ""DataMappings"":[{""XmlMappingData"":""<map/>"",""TargetSystem"":{""Uid"":""0b5d6a3e-2c41-4f2b-9c55-3a0c1e9e7d10"",""Name"":""Default""}}],
                ""Localizations"":[{""XmlData"":""<loc/>"",""Language"":{""Name"":""German (Germany)"",""NativeName"":""Deutsch (Deutschland)"",""Culture"":""de-DE""}}],
                ""Metadata"":null,
                ""Resources"":[{""ResourceData"":""AQID"",""ContentType"":""image/png"",""FileName"":""a.png"",""Timestamp"":""2026-12-18T10:18:10.079Z"",
                    ""Uid"":""0b5d6a3e-2c41-4f2b-9c55-3a0c1e9e7d10"",""Language"":{""Culture"":""de-DE""}}]}";

            var template = Template.FromRest(ReadAsClient<TemplateStructure>(reply));

            // The reply's Uid uses the same value as the FolderUid constant, so this checks the
            // template Uid.
            Assert.Equal(FolderUid, template.Uid);
            Assert.Equal(3, template.Version);
            // State arrives as the number 1 and must be kept as a short.
            Assert.Equal((short)1, template.State);
            Assert.Equal("Mobile", template.ViewName);
            Assert.Null(template.FolderUid);
            Assert.Equal("<Canvas/>", template.Data);
            Assert.Equal(TargetUid, template.DataMappings[0].TargetSystem.Uid);
            Assert.Equal("Default", template.DataMappings[0].TargetSystem.Name);
            Assert.Equal("de-DE", template.Localizations[0].Language);
            Assert.Equal("<loc/>", template.Localizations[0].XmlData);
            Assert.Equal(new byte[] { 1, 2, 3 }, template.Resources[0].Data);
            Assert.Equal("de-DE", template.Resources[0].Language);
            // DateTime equality compares ticks and ignores Kind, so this pins the wall-clock value
            // with its 79 milliseconds but not the kind.
            Assert.Equal(new DateTime(2026, 12, 18, 10, 18, 10, 79, DateTimeKind.Utc), template.Resources[0].TimeStamp);
            // The reply has no pages member, so PagesInfo must stay null rather than become an
            // empty list.
            Assert.Null(template.PagesInfo);
        }

        [Fact]
        public void CompileRequestAndReplyKeepTheirShape()
        {
            var request = new CompileRequest
            {
                SourceCodes = new[] { new SourceCodeInfo { Code = "class A {}", FileName = "ThisForm.cs" } },
                ConditionalCompileSymbols = new[] { "VIEW_BASE" }
            };

            // An exact string pins the member names, their order and that both collections are
            // written as JSON arrays.
            Assert.Equal(@"{""SourceCodes"":[{""Code"":""class A {}"",""FileName"":""ThisForm.cs""}],""ConditionalCompileSymbols"":[""VIEW_BASE""]}",
                JsonConvert.SerializeObject(request));

            // AssemblyRawData null in the reply must stay null, which is asserted last.
            var result = ReadAsClient<CompileResult>(@"{""AssemblyRawData"":null,""Errors"":[{""Column"":5,""ErrorNumber"":""CS1002"",
                ""ErrorText"":""; expected"",""FileName"":""ThisForm.cs"",""IsWarning"":false,""Line"":12}]}");

            var error = Assert.Single(result.Errors);
            Assert.Equal("CS1002", error.ErrorNumber);
            Assert.Equal("; expected", error.ErrorText);
            Assert.Equal("ThisForm.cs", error.FileName);
            Assert.Equal(12, error.Line);
            Assert.Equal(5, error.Column);
            Assert.False(error.IsWarning);
            Assert.Null(result.AssemblyRawData);
        }

        [Fact]
        public void UploadReplyGivesTheState()
        {
            // State 2 must read as InvalidName, so the numbers of the REST enum have to match the
            // server's.
            var invalid = ReadAsClient<UploadReferenceResult>(@"{""AllowedChars"":""A-Z a-z 0-9 ."",""ErrorMsg"":null,""State"":2}");

            Assert.Equal(UploadReferenceState.InvalidName, invalid.State);
            Assert.Equal("A-Z a-z 0-9 .", invalid.AllowedChars);
        }

        [Fact]
        public void CreateFolderRequestIsSentAsTheServerReadsIt()
        {
            var request = new CreateFolderRequest { ParentUid = null, Name = "Forms", Description = "d", IsSystem = false };

            // A null ParentUid must be written as an explicit null and IsSystem as false, not
            // dropped.
            Assert.Equal(@"{""ParentUid"":null,""Name"":""Forms"",""Description"":""d"",""IsSystem"":false}", JsonConvert.SerializeObject(request));
        }

        [Fact]
        public void LanguageIsDescribedFromItsCulture()
        {
            // A known culture name fills Name and NativeName from the culture's data; NativeName
            // is only checked for being non-empty.
            var language = new LanguageStructure("de-DE");

            Assert.Equal("de-DE", language.Culture);
            Assert.Equal("German (Germany)", language.Name);
            Assert.False(string.IsNullOrEmpty(language.NativeName));
        }

        // ---- error paths ----

        [Fact]
        public void UnknownCultureIsSentByItsNameAlone()
        {
            // A name that no culture matches must not throw: Culture keeps the text and both
            // descriptive names stay null.
            var language = new LanguageStructure("no such culture");

            Assert.Equal("no such culture", language.Culture);
            Assert.Null(language.Name);
            Assert.Null(language.NativeName);
        }

        [Fact]
        public void EmptyReplyGivesNoTemplate()
        {
            // An empty reply must give a null template rather than an exception.
            Assert.Null(Template.FromRest(ReadAsClient<TemplateStructure>("")));
        }

        [Fact]
        public void MalformedTargetSystemUidBecomesEmpty()
        {
            // FromRest must turn a Uid that isn't a Guid into Guid.Empty and keep the rest of the
            // mapping.
            var mapping = TemplateDataMapping.FromRest(ReadAsClient<DataMappingStructure>(
                @"{""XmlMappingData"":""<map/>"",""TargetSystem"":{""Uid"":""abc"",""Name"":""Default""}}"));

            Assert.Equal(Guid.Empty, mapping.TargetSystem.Uid);
            Assert.Equal("Default", mapping.TargetSystem.Name);
        }

        [Fact]
        public void ErrorStatusThrowsWithCodeAndServerText()
        {
            // The status is given by its number, with a reason phrase and a text body that the
            // exception is checked against.
            var response = new HttpResponseMessage((HttpStatusCode)422)
            {
                ReasonPhrase = "Unprocessable Entity",
                Content = new StringContent("Template not found")
            };

            var ex = Assert.Throws<HttpResponseCodeException>(() => HttpExtensions.EnsureSuccess(response));

            // HttpCode keeps the numeric status, Details the body text, Message both code and
            // reason, and ToString leads with the body text.
            Assert.Equal(422, (int)ex.HttpCode);
            Assert.Equal("Template not found", ex.Details);
            Assert.Contains("422 Unprocessable Entity", ex.Message);
            Assert.StartsWith("Template not found", ex.ToString());
        }
    }
}
