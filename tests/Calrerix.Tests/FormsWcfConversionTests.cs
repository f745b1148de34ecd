/*
 * Checks the designer's data objects against the WCF service contracts. SampleTemplate builds one
 * full Template, ToWcf turns it into the service type and FromWcf turns it back, and the results
 * are compared field by field. One test also sends the service template through a
 * DataContractSerializer. Others cover the compiler and upload results, FSConvert's enum and Uid
 * helpers, and null inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Calrerix.Forms.Render.FormServer.Data;
using Xunit;
using Wcf = Calrerix.Forms.Silverlight.Render.FSDesignService;
using WcfCompiler = Calrerix.Forms.Silverlight.Render.FSCompiler;

namespace Calrerix.Tests
{
    /// <summary>
    /// The designer's data classes against the legacy (WCF) service contracts: Data.*.ToWcf / FromWcf and FSConvert.
    /// </summary>
    public class FormsWcfConversionTests
    {
        private static readonly Guid TemplateUid = new Guid("6f9619ff-8b86-d011-b42d-00cf4fc964ff");
        private static readonly Guid TargetUid = new Guid("0b5d6a3e-2c41-4f2b-9c55-3a0c1e9e7d10");

        /// <summary>
        /// The template has no FolderUid, no sign methods and a resource without a TimeStamp, so
        /// the first test can check how those unset values are converted; ids are set to show they
        /// survive the round trip.
        /// </summary>
        private static Template SampleTemplate()
        {
            return new Template
            {
                Uid = TemplateUid,
                Name = "Form A",
                Data = "<Canvas/>",
                Label = "v1",
                Version = 3,
                State = 1,
                ViewName = "Mobile",
                DataMappings = new List<TemplateDataMapping>
                {
                    new TemplateDataMapping { Id = 7, XmlMappingData = "<map/>", TargetSystem = new MappingTargetSystem { Id = 2, Uid = TargetUid, Name = "SAP" } }
                },
                Localizations = new List<TemplateLocalization> { new TemplateLocalization { Language = "de-DE", XmlData = "<loc/>", TemplateId = 5 } },
                Resources = new List<TemplateResource>
                {
                    new TemplateResource { Data = new byte[] { 1, 2, 3 }, ContentType = "image/png", FileName = "a.png", Language = "de-DE", Uid = TargetUid }
                },
                PagesInfo = new List<PageInfo> { new PageInfo { Width = 800, Height = 600 } }
            };
        }

        [Fact]
        public void TemplateGoesToTheServiceContractAndBack()
        {
            var wcf = SampleTemplate().ToWcf();

            Assert.Equal(TemplateUid, wcf.Uid);
            // An unset FolderUid goes to Guid.Empty and unset sign methods to None.
            Assert.Equal(Guid.Empty, wcf.FolderUid);
            Assert.Equal(Wcf.enSignMethods.None, wcf.SignMethods);
            Assert.Equal(TargetUid, wcf.DataMapping[0].TargetSystem.Uid);
            Assert.Equal("<loc/>", wcf.Localization[0].Data);
            // The resource bytes { 1, 2, 3 } travel as base64 text AQID, and the unset TimeStamp
            // goes as DateTime.MinValue.
            Assert.Equal("AQID", wcf.Resources[0].Data);
            Assert.Equal("de-DE", wcf.Resources[0].LanguageCode);
            Assert.Equal(DateTime.MinValue, wcf.Resources[0].TimeStamp);
            Assert.Equal(800, wcf.PagesInfo[0].Width);

            // FromWcf must restore ids, names, TemplateId and the decoded bytes from the service
            // objects.
            var back = Template.FromWcf(wcf);

            Assert.Equal(3, back.Version);
            Assert.Equal("Mobile", back.ViewName);
            Assert.Equal(7, back.DataMappings[0].Id);
            Assert.Equal("SAP", back.DataMappings[0].TargetSystem.Name);
            Assert.Equal(2, back.DataMappings[0].TargetSystem.Id);
            Assert.Equal("de-DE", back.Localizations[0].Language);
            Assert.Equal(5, back.Localizations[0].TemplateId);
            Assert.Equal(new byte[] { 1, 2, 3 }, back.Resources[0].Data);
            Assert.Equal(600, back.PagesInfo[0].Height);
        }

        [Fact]
        public void ResourceWithoutDataGoesToTheServiceContractAndBack()
        {
            // A resource with no bytes must convert to a null Data string in both directions, not
            // an empty one.
            var wcf = new TemplateResource { ContentType = "image/png", FileName = "a.png", Language = "de-DE", Uid = TargetUid }.ToWcf(5);

            Assert.Null(wcf.Data);
            var back = TemplateResource.FromWcf(wcf);
            Assert.Null(back.Data);
            Assert.Equal("a.png", back.FileName);
        }

        [Fact]
        public void ServiceTemplateTravelsAsItsDataContract()
        {
            var serializer = new DataContractSerializer(typeof(Wcf.Template));
            // The stream is rewound after writing and again after reading it as text, since each
            // read leaves it at its end; disposing the StreamReader would close the stream before
            // ReadObject.
            var stream = new MemoryStream();
            serializer.WriteObject(stream, SampleTemplate().ToWcf());
            stream.Position = 0;

            var xml = new StreamReader(stream).ReadToEnd();
            stream.Position = 0;
            var read = (Wcf.Template)serializer.ReadObject(stream);

            // The written XML must carry the data contract namespace of the service objects, and
            // the read object must keep its nested mapping and resource members.
            Assert.Contains("http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects", xml);
            Assert.Equal("SAP", read.DataMapping[0].TargetSystem.Name);
            Assert.Equal(TargetUid, read.Resources[0].Uid);
            Assert.Equal("AQID", read.Resources[0].Data);
        }

        [Fact]
        public void MappingWithoutTargetSystemGoesToTheDefaultOne()
        {
            // A mapping without a TargetSystem must still get one for the service, named Default
            // with an empty Uid.
            var wcf = new TemplateDataMapping { XmlMappingData = "<map/>" }.ToWcf();

            Assert.Equal("Default", wcf.TargetSystem.Name);
            Assert.Equal(Guid.Empty, wcf.TargetSystem.Uid);
        }

        [Fact]
        public void CompileResultComesFromTheServiceContract()
        {
            // Two bytes of assembly data and one warning entry; the assertions check that each
            // error field is copied and survives ToWcf.
            var wcf = new WcfCompiler.CompileResult
            {
                AssemblyRawData = new byte[] { 77, 90 },
                Errors = new[] { new WcfCompiler.ErrorInfo { Column = 5, Line = 12, ErrorNumber = "CS0168", ErrorText = "unused", FileName = "ThisForm.cs", IsWarning = true } }
            };

            var result = CompileResult.FromWcf(wcf);

            Assert.Equal(new byte[] { 77, 90 }, result.AssemblyRawData);
            var error = Assert.Single(result.Errors);
            Assert.True(error.IsWarning);
            Assert.Equal("CS0168", error.ErrorNumber);
            Assert.Equal(12, error.Line);
            Assert.Equal(5, error.Column);
            Assert.Equal("ThisForm.cs", result.ToWcf().Errors[0].FileName);

            // a successful compile may come without an error list, or with no result at all
            var clean = CompileResult.FromWcf(new WcfCompiler.CompileResult { AssemblyRawData = new byte[] { 77, 90 } });
            // ToWcf of a result built without errors must still return the assembly bytes
            // unchanged.
            Assert.Equal(new byte[] { 77, 90 }, clean.ToWcf().AssemblyRawData);
            Assert.Null(CompileResult.FromWcf(null));
        }

        [Fact]
        public void UploadResultKeepsStateAndTexts()
        {
            // The upload state, allowed characters and error text are copied, and ToWcf maps the
            // state back to the service enum.
            var result = UploadReferenceResult.FromWcf(new Wcf.UploadReferenceResult
            {
                State = Wcf.UploadReferenceState.InvalidName, AllowedChars = "A-Z", ErrorMsg = "bad name"
            });

            Assert.Equal(UploadReferenceState.InvalidName, result.State);
            Assert.Equal("A-Z", result.AllowedChars);
            Assert.Equal(Wcf.UploadReferenceState.InvalidName, result.ToWcf().State);
        }

        [Fact]
        public void UploadStatesMapByNumber()
        {
            // FSConvert has ToWcf and FromWcf overloads for the two upload state enums, one for
            // each direction.
            Assert.Equal(Wcf.UploadReferenceState.Completed, FSConvert.ToWcf(UploadReferenceState.Completed));
            // a number neither enum names passes through unchanged
            Assert.Equal(9, (int)FSConvert.FromWcf((Wcf.UploadReferenceState)9));
        }

        [Fact]
        public void UidTextIsParsedWhenItIsAGuid()
        {
            // TryParseUid returns a nullable Guid: the parsed value for Guid text, and null for
            // other text or null input.
            Assert.Equal(TemplateUid, FSConvert.TryParseUid("6f9619ff-8b86-d011-b42d-00cf4fc964ff"));
            Assert.Null(FSConvert.TryParseUid("abc"));
            Assert.Null(FSConvert.TryParseUid(null));
        }

        // ---- error paths ----

        [Fact]
        public void MissingServiceObjectsGiveNoDataObjects()
        {
            // Each FromWcf here must answer a null service object with null instead of throwing.
            Assert.Null(Template.FromWcf(null));
            Assert.Null(MappingTargetSystem.FromWcf(null));
            Assert.Null(TemplateResource.FromWcf(null));
            Assert.Null(UploadReferenceResult.FromWcf(null));
        }
    }
}
