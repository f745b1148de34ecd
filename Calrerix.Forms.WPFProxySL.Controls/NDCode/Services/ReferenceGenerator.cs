/*
 * Generates C# client proxy source for a web service from its WSDL. Generate fetches metadata over
 * HTTP GET and builds WCF contract and client types into a static CodeDOM compile unit. It then
 * rewrites that tree: client classes get new base classes and constructors, data contracts switch
 * to INotifyPropertyChanged, and for Silverlight the synchronous interface methods are dropped.
 * GenerateWebReference instead imports a classic web-service description through
 * ServiceDescriptionImporter. Both paths render the unit with C bracing and pass the text through
 * PostProcessCode, which cuts the generator header and prepends a resource comment stamped with
 * the assembly version. The compile unit, provider and options are static, so all instances share
 * them.
 */
namespace Calrerix.Forms.Silverlight.Controls.NDCode.Services
{
  using System;
  using System.CodeDom;
  using System.CodeDom.Compiler;
  using System.Collections;
  using System.Collections.ObjectModel;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.IO;
  using System.Reflection;
  using System.Security.Cryptography;
  using System.ServiceModel;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.ServiceModel.Description;
  using System.Xml;
  using System.Xml.Serialization;
  using System.Xml.Schema;
  using System.Web.Services;
  using System.Web.Services.Description;
  using Calrerix.Forms.Silverlight.Controls.Properties;
  using ServiceDescription = System.Web.Services.Description.ServiceDescription;

  public class ReferenceGenerator
  {
    #region Fields (12) 

    /// <summary>
    /// Shared by every instance and call; each generating method resets its namespaces before
    /// rendering.
    /// </summary>
    private static CodeCompileUnit _codeUnit;
    private static CodeDomProvider _codeProvider;
    private static CodeGeneratorOptions _codeGenOpts;
    /// <summary>
    /// These parameter types mark a method as Begin/End-style asynchronous; IsMethodAsync compares
    /// them by full name.
    /// </summary>
    private static Type[] _asyncParamTypes;
    /// <summary>
    /// Picks a tab or four-space indent for the writer in Generate; GenerateWebReference does not
    /// use it.
    /// </summary>
    private bool _useTabs = true;
    /// <summary>
    /// Matched as a prefix, so a generic name keeps its arity suffix after the swap. For example,
    /// System.ServiceModel.ClientBase`1 becomes Calrerix.Forms.Render.Services.ClientBase`1.
    /// </summary>
    private const string OLD_CLIENT_BASE_CLASS = "System.ServiceModel.ClientBase";
    private const string NEW_CLIENT_BASE_CLASS_SL = "Calrerix.Forms.Silverlight.Render.Services.ClientBase";
    private const string NEW_CLIENT_BASE_CLASS_WPF = "Calrerix.Forms.Render.Services.ClientBase";
    /// <summary>
    /// Classes listing this base are treated as data contracts, and ProcessDataContract replaces it
    /// with NEW_DC_BASE_IFACE.
    /// </summary>
    private const string OLD_DC_BASE_IFACE = "System.Runtime.Serialization.IExtensibleDataObject";
    private const string NEW_DC_BASE_IFACE = "System.ComponentModel.INotifyPropertyChanged";
    private const string EXTDATAOBJ_TYPE = "System.Runtime.Serialization.ExtensionDataObject";
    private const string DC1_ATTR_NAME = "System.Runtime.Serialization.DataContractAttribute";

    #endregion Fields 

    #region Constructors (1) 

    static ReferenceGenerator()
    {
      _codeUnit = new CodeCompileUnit();
      _codeProvider = CodeDomProvider.CreateProvider("C#");
      _codeGenOpts = new CodeGeneratorOptions();
      // C bracing puts each opening brace on its own line; PostProcessCode later collapses the
      // whitespace that follows each brace.
      _codeGenOpts.BracingStyle = "C";
      _asyncParamTypes = new Type[] { typeof(AsyncCallback), typeof(IAsyncResult) };            
    }

    #endregion Constructors 

    /// <summary>
    /// Enable / disable soft tabs in generated text.
    /// </summary>
    public bool UseTabs
    {
      get
      {
        return _useTabs;
      }
      set
      {
        _useTabs = value;
      }
    }

    /// <summary>
    /// Import endpoints from WSDL documents.
    /// </summary>
    /// <param name="serviceUrl">URL of the service to import.</param>
    /// <param name="forSilverlight">Generate additional code for Silverlight.</param>
    /// <returns>An Enumerable list of ServiceEndpoint object</returns>
    public ServiceEndpointCollection ImportEndpoints(string serviceUrl, bool forSilverlight)
    {
      // Make sure serviceUrl is passed on as http://.../?wsdl
      UriBuilder builder = new UriBuilder(serviceUrl);
      // UriBuilder.Query includes the leading '?', so the test compares against "?wsdl". Setting
      // it to "wsdl" yields "?wsdl", and the lowercase comparison keeps "?WSDL" as it is.
      if (builder.Query.ToLower() != "?wsdl")
      { // Not "wsdl"? Query either empty or "disco"
        builder.Query = "wsdl";
      }

      MetadataExchangeClient mexClient = new MetadataExchangeClient(builder.Uri, MetadataExchangeClientMode.HttpGet);
      // GetMetadata downloads the service metadata over HTTP GET, and any download failure
      // surfaces as an exception here.
      WsdlImporter importer = new WsdlImporter(mexClient.GetMetadata());

      ServiceContractGenerator gen = new ServiceContractGenerator(_codeUnit);
      gen.Options = ServiceContractGenerationOptions.ClientClass;
      if (forSilverlight)
      {
        gen.Options |= ServiceContractGenerationOptions.AsynchronousMethods |
          ServiceContractGenerationOptions.EventBasedAsynchronousMethods;
      }

      return importer.ImportAllEndpoints();
    }

    /// <summary>
    /// Generate a service client class from the WSDL document at serviceUrl.
    /// </summary>
    /// <param name="serviceUrl">URL of the service to generate client class for.</param> 
    /// <param name="namespaceName">A namespace to put the code into.</param>
    /// <param name="forSilverlight">Generate additional code for Silverlight.</param>
    public string Generate(string serviceUrl, string namespaceName, bool forSilverlight)
    {
      // Reinitialize code class
      _codeUnit.AssemblyCustomAttributes.Clear();
      _codeUnit.EndDirectives.Clear();
      _codeUnit.Namespaces.Clear();
      _codeUnit.ReferencedAssemblies.Clear();
      _codeUnit.StartDirectives.Clear();
      // This clearing matters because the unit is static and still holds the previous call's
      // output.
      _codeUnit.UserData.Clear();

      // This appends ?wsdl only when the URL does not already end with it, case-insensitively, so
      // a URL ending in .svc gets "?wsdl" added.
      MetadataExchangeClient mex = new MetadataExchangeClient(new Uri(serviceUrl.ToLower().EndsWith("?wsdl") ? serviceUrl : serviceUrl + "?wsdl"), MetadataExchangeClientMode.HttpGet);

      WsdlImporter importer = new WsdlImporter(mex.GetMetadata());

      // The generator writes into the static unit, so gen.TargetCompileUnit below is the same
      // object that _codeUnit renders later.
      ServiceContractGenerator gen = new ServiceContractGenerator(_codeUnit);
      gen.Options = ServiceContractGenerationOptions.ClientClass;
      // Silverlight adds Begin/End and event-based async methods; RemoveSynchroMethods later keeps
      // only the Begin/End-style ones on the interface.
      if (forSilverlight)
      {
        gen.Options |= ServiceContractGenerationOptions.AsynchronousMethods |
          ServiceContractGenerationOptions.EventBasedAsynchronousMethods;
      }

      Collection<ContractDescription> contracts = importer.ImportAllContracts();
      
      foreach (ContractDescription contract in contracts)
      {
        gen.GenerateServiceContractType(contract);
      }

      // Generation errors abort the call before any code is rendered.
      if (gen.Errors.Count != 0)
      {
        throw new NDMultiException(gen.Errors); // with gen.Errors.Count elements inside
      }

      StringBuilder sb = new StringBuilder();
      IndentedTextWriter w = new IndentedTextWriter(new StringWriter(sb), _useTabs ? "\t" : "    ");

      List<string> originalNSNames = new List<string>();
      // The loop runs backwards so RemoveAt does not shift indices still to be visited. Empty
      // namespaces are dropped, and every other one is renamed to namespaceName. Each previous
      // non-empty name is recorded for the textual replacement after rendering.
      for (int i = gen.TargetCompileUnit.Namespaces.Count - 1; i >= 0; i--)
      {
        CodeNamespace ns = gen.TargetCompileUnit.Namespaces[i];

        if (ns.Types.Count == 0)
        {
          gen.TargetCompileUnit.Namespaces.RemoveAt(i);
          continue;
        }

        if (ns.Name != string.Empty)
        {
          originalNSNames.Add(ns.Name);
        }

        ns.Name = namespaceName;
      }

      foreach (CodeNamespace nspace in gen.TargetCompileUnit.Namespaces)
      {
        // Maps each contract interface to the client class that implements it, or to null when no
        // such class is found.
        Dictionary<CodeTypeDeclaration, CodeTypeDeclaration> synchros = new Dictionary<CodeTypeDeclaration, CodeTypeDeclaration>();

        nspace.Imports.Clear();

        foreach (CodeTypeDeclaration type in nspace.Types)
        {
          if (type.IsInterface)
          {
            synchros[type] = FindClientWithIface(type, nspace);
          }
          else if (type.IsClass)
          {
            // Classes are emitted as non-partial.
            type.IsPartial = false;

            // Client classes are tested first, so a client class is never also processed as a data
            // contract.
            if (IsClientClass(type, contracts))
            {
              type.CustomAttributes.Clear();
              ShuffleConstructors(type, serviceUrl);
              SetClientBaseClass(type, forSilverlight);
            }
            else if (IsDataContract(type))
            {
              ProcessDataContract(type);
            }

            // Every member attribute of every class is removed; the type-level DataContract
            // attribute that ProcessDataContract kept stays on the type.
            foreach (CodeTypeMember mbr in type.Members)
            {
              mbr.CustomAttributes.Clear();
            }
          }
        }

        // Runs after the whole namespace is scanned, when every interface has been paired with its
        // client.
        if (forSilverlight)
        {
          foreach (KeyValuePair<CodeTypeDeclaration, CodeTypeDeclaration> intfCltPair in synchros)
          {
            RemoveSynchroMethods(intfCltPair.Key, intfCltPair.Value);
          }
        }
      }

      // Renders the static unit, which the generator and the steps above have edited in place.
      _codeProvider.GenerateCodeFromCompileUnit(_codeUnit, w, _codeGenOpts);
      w.Close();

      //  Replace original namespaces to our passed
      for (int i = 0; i < originalNSNames.Count; i++)
      {
        // With a blank target name, a dot is appended to the old name so the qualifier vanishes
        // cleanly. For example, with "Svc.Ref", the text "Svc.Ref.Foo" becomes "Foo" and not
        // ".Foo". The replacement is textual over the whole output.
        if (string.IsNullOrWhiteSpace(namespaceName))
        {
          originalNSNames[i] += ".";
        }

        sb.Replace(originalNSNames[i], namespaceName);
      }

      return PostProcessCode(sb);
    }

    /// <summary>
    /// Gets code of the web service (code-behind page of the web-reference)
    /// </summary> 
    /// <param name="serviceUrl">URL of the service to generate client class for.</param>
    /// <param name="protocolName">Web service protocol name, like Soap, Soap12, Http, Http12, Post12 or Get12. 
    /// Soap protocol leads to BasicHttpBinding generation; others to WSHttpBinding.</param>
    /// <param name="generateNewAsync">Write new Task-based Async methods for the web reference page code</param>
    /// <param name="namespaceName">A namespace to put the code into.</param>
    internal string GenerateWebReference(string serviceUrl, string protocolName, bool generateNewAsync, string namespaceName)
    {
      // Pass on wsdl?        
      if (!serviceUrl.ToLower().EndsWith("?wsdl"))
      {
        // Appends ?wsdl unless the URL already ends with it, case-insensitively, as Generate does.
        serviceUrl += "?wsdl";
      }

      ServiceDescription sd;
      // DTDs are ignored while reading the WSDL, and the reader is disposed once the description
      // is parsed.
      using (XmlTextReader reader = new XmlTextReader(serviceUrl) { DtdProcessing = DtdProcessing.Ignore })
      {
        sd = ServiceDescription.Read(reader);
      }
      ServiceDescriptionImporter sdImp = new ServiceDescriptionImporter();

      if (!string.IsNullOrEmpty(protocolName))
      {
        // An empty protocol name leaves the importer's default protocol in place.
        sdImp.ProtocolName = protocolName;
      }

      sdImp.AddServiceDescription(sd, null, null);
      sdImp.Style = ServiceDescriptionImportStyle.Client;// Async by hand
      // GenerateProperties emits properties instead of public fields. The flag picks event-based
      // ...Async methods (GenerateNewAsync) or Begin/End pairs (GenerateOldAsync).
      sdImp.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties | (generateNewAsync ? CodeGenerationOptions.GenerateNewAsync : CodeGenerationOptions.GenerateOldAsync);

      CodeNamespace ns = new CodeNamespace(namespaceName);
      sdImp.Import(ns, _codeUnit);

      _codeUnit.Namespaces.Clear();
      // The imported namespace replaces whatever namespaces the shared unit held, so only this
      // service's types are rendered.
      _codeUnit.Namespaces.Add(ns);

      StringBuilder sb2 = new StringBuilder();
      StringWriter stringWriter = new StringWriter(sb2);
      // Uses the importer's own code generator with the shared bracing options; there is no
      // indented writer here, so UseTabs has no effect.
      sdImp.CodeGenerator.GenerateCodeFromCompileUnit(_codeUnit, stringWriter, _codeGenOpts);

      return PostProcessCode(sb2);
    }

    #region Helpers (14) 

    /// <summary>
    /// Uses an exact string match on BaseType, so a generic base such as ClientBase`1 does not
    /// equal ClientBase.
    /// </summary>
    private static bool HasBaseType(CodeTypeDeclaration type, string baseTypeName)
    {
      foreach (CodeTypeReference baseTypeRef in type.BaseTypes)
      {
        if (baseTypeRef.BaseType == baseTypeName)
        {
          return true;
        }
      }

      return false;
    }

    private static bool IsDataContract(CodeTypeDeclaration type)
    {
      return type.IsClass && HasBaseType(type, OLD_DC_BASE_IFACE);
    }

    /// <summary>
    /// Turns a generated data contract into a change-notifying class. It keeps only the
    /// DataContract attribute and swaps the base interface. It drops extension-data members, guards
    /// each setter with an equality test that raises PropertyChanged, and adds the event and its
    /// raiser.
    /// </summary>
    private static void ProcessDataContract(CodeTypeDeclaration type)
    {
      // Iterates backwards so removals do not skip the attribute that follows.
      for (int i = type.CustomAttributes.Count - 1; i >= 0; i--)
      {
        if (type.CustomAttributes[i].AttributeType.BaseType != DC1_ATTR_NAME)
        {
          type.CustomAttributes.RemoveAt(i);
        }
      }

      // Only the first matching base reference is replaced.
      foreach (CodeTypeReference baseTypeRef in type.BaseTypes)
      {
        if (baseTypeRef.BaseType == OLD_DC_BASE_IFACE)
        {
          baseTypeRef.BaseType = NEW_DC_BASE_IFACE;
          break;
        }
      }

      // Removing ExtensionDataObject (obsolete status generates warnings) 
      for (int i = type.Members.Count - 1; i >= 0; i--)
      {
        CodeMemberProperty codeprop = type.Members[i] as CodeMemberProperty;
        CodeMemberField codefield = type.Members[i] as CodeMemberField;

        // Both the backing field and the property of type ExtensionDataObject are removed.
        if ((codeprop != null && codeprop.Type.BaseType == EXTDATAOBJ_TYPE) ||
            (codefield != null && codefield.Type.BaseType == EXTDATAOBJ_TYPE))
        {
          type.Members.RemoveAt(i);
        }
      }

      // Add PropertyChanged implementation
      foreach (CodeTypeMember codeType in type.Members)
      {
        CodeMemberProperty codeprop = codeType as CodeMemberProperty;

        // The setter's first statement is taken as the field assignment and wrapped in an if,
        // followed by RaisePropertyChanged. For an int property Age, the setter becomes: if
        // (ageField.Equals(value) != true) { ageField = value; RaisePropertyChanged("Age"); }.
        // Non-primitive types use object.Equals(field, value) instead, which also accepts a null
        // field.
        if (codeprop != null && codeprop.HasSet)
        {
          CodeAssignStatement codeAssStmt = codeprop.SetStatements[0] as CodeAssignStatement;
          CodeConditionStatement codeIfStmt = new CodeConditionStatement(
            new CodeBinaryOperatorExpression(
              IsTypePrimitive(codeprop.Type) ?
                new CodeMethodInvokeExpression(codeAssStmt.Left, "Equals", new CodePropertySetValueReferenceExpression()) :
                new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(object)), "Equals", codeAssStmt.Left, new CodePropertySetValueReferenceExpression()),
              CodeBinaryOperatorType.IdentityInequality,
              new CodePrimitiveExpression(true)
            ),
            codeAssStmt,
            new CodeExpressionStatement(
              new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "RaisePropertyChanged", new CodePrimitiveExpression(codeprop.Name))
            )
          );

          codeprop.SetStatements[0] = codeIfStmt;

          // XML DOM property types are swapped to the matching LINQ to XML types, but only for
          // properties with setters.
          if (codeprop.Type.BaseType == "System.Xml.XmlDocument")
          {
            codeprop.Type.BaseType = "System.Xml.Linq.XDocument";
          }

          if (codeprop.Type.BaseType == "System.Xml.XmlElement")
          {
            codeprop.Type.BaseType = "System.Xml.Linq.XElement";
          }
        }
      }

      // The event must be added after the loop, because adding to Members while the foreach
      // enumerates it would invalidate the enumerator.
      type.Members.Add(new CodeMemberEvent()
      {
        Attributes = MemberAttributes.Public,
        Type = new CodeTypeReference(typeof(PropertyChangedEventHandler)),
        Name = "PropertyChanged"
      });

      // Family emits a protected method whose body is: if (this.PropertyChanged != null)
      // PropertyChanged(this, new PropertyChangedEventArgs(propertyName)).
      CodeMemberMethod codemeth = new CodeMemberMethod()
      {
        Attributes = MemberAttributes.Family,
        Name = "RaisePropertyChanged"
      };
      codemeth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "propertyName"));

      codemeth.Statements.Add(new CodeConditionStatement(
        new CodeBinaryOperatorExpression(
          new CodeEventReferenceExpression(new CodeThisReferenceExpression(), "PropertyChanged"),
          CodeBinaryOperatorType.IdentityInequality,
          new CodePrimitiveExpression(null)
        ),
        new CodeExpressionStatement(
          new CodeMethodInvokeExpression
            (null, "PropertyChanged",
              new CodeThisReferenceExpression(),
              new CodeObjectCreateExpression(
                new CodeTypeReference(typeof(PropertyChangedEventArgs)),
                new CodeArgumentReferenceExpression("propertyName")
              )
            )
        )
      ));

      type.Members.Add(codemeth);
    }

    private static bool IsTypePrimitive(CodeTypeReference typeRef)
    {
      // Type.GetType resolves unqualified names only from mscorlib or the calling assembly.
      // System.Int32 counts as primitive, System.String resolves but is not primitive, and an
      // unresolved name counts as non-primitive.
      Type type = Type.GetType(typeRef.BaseType);

      return type != null && type.IsPrimitive;
    }

    private static string PostProcessCode(StringBuilder sbCode)
    {
      // Remove empty lines before {
      string strcode = sbCode.ToString();
      // After each '{', the run of whitespace up to its last newline collapses into one newline,
      // so blank lines right after a brace disappear.
      strcode = Regex.Replace(strcode, @"{\s*\n", "{" + Environment.NewLine);

      // Remove first VS2010 auto-comments
      int idx3 = strcode.IndexOf("//---", 5);
      // The search above starts at index 5, skipping a "//---" at the very start. idx3 then moves
      // to the newline ending the line that was found, and the loop below skips any further blank
      // lines before the cut.
      idx3 = strcode.IndexOf(Environment.NewLine, idx3 + 5);
      for (; strcode.Substring(idx3, 2) == Environment.NewLine; idx3 += Environment.NewLine.Length); // remove empty lines too
      strcode = strcode.Substring(idx3);

      // Create our own comments
      return string.Format(Resources.SvcClientStartComment, GetExeVersion()) + Environment.NewLine + strcode;
    }

    private static void SetClientBaseClass(CodeTypeDeclaration client, bool forSilverlight)
    {
      foreach (CodeTypeReference baseTypeRef in client.BaseTypes)
      {
        // Only a base whose name starts with the WCF ClientBase name is rewritten, and its generic
        // suffix is kept.
        if (baseTypeRef.BaseType.IndexOf(OLD_CLIENT_BASE_CLASS) == 0)
        {
          if (forSilverlight)
          {
            baseTypeRef.BaseType = NEW_CLIENT_BASE_CLASS_SL + baseTypeRef.BaseType.Substring(OLD_CLIENT_BASE_CLASS.Length);
          }
          else
          {
            baseTypeRef.BaseType = NEW_CLIENT_BASE_CLASS_WPF + baseTypeRef.BaseType.Substring(OLD_CLIENT_BASE_CLASS.Length);
          }
        }
      }
    }

    /// <summary>
    /// Compares the interface's Name with each class's base references and returns the first class
    /// that lists it, or null.
    /// </summary>
    private static CodeTypeDeclaration FindClientWithIface(CodeTypeDeclaration iface, CodeNamespace ns)
    {
      foreach (CodeTypeDeclaration type in ns.Types)
      {
        if (!type.IsClass)
        {
          continue;
        }

        foreach (CodeTypeReference baseType in type.BaseTypes)
        {
          if (baseType.BaseType == iface.Name)
          {
            return type;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Keeps the parameterless constructor, chains it to the new one-string constructor, and
    /// removes every constructor that has parameters. It then adds (string serviceUrl) :
    /// base(serviceUrl) and (string serviceUrl, BasicHttpSecurityMode securityMode) :
    /// base(serviceUrl, securityMode).
    /// </summary>
    private static void ShuffleConstructors(CodeTypeDeclaration type, string serviceUrl)
    {
      CodeConstructor ctor;

      for (int i = type.Members.Count - 1; i >= 0; i--)
      {
        ctor = type.Members[i] as CodeConstructor;

        if (ctor != null)
        {
          if (ctor.Parameters.Count == 0)
          {
            // Wrapping the URL in quotes inside a variable reference emits it verbatim as a
            // literal, giving : this("<serviceUrl as passed to Generate>").
            ctor.ChainedConstructorArgs.Add(new CodeVariableReferenceExpression("\"" + serviceUrl + "\""));
          }
          else
          {
            type.Members.RemoveAt(i);
          }
        }
      }

      ctor = new CodeConstructor();
      ctor.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof(string)), "serviceUrl"));
      ctor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("serviceUrl"));
      type.Members.Add(ctor);

      ctor = new CodeConstructor();
      ctor.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof(string)), "serviceUrl"));
      ctor.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof(BasicHttpSecurityMode)), "securityMode"));
      ctor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("serviceUrl"));
      ctor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("securityMode"));
      type.Members.Add(ctor);
    }

    private static void RemoveSynchroMethods(CodeTypeDeclaration iface, CodeTypeDeclaration client)
    {
      // A null interface ends the call; a null client only skips the removal on the class side.
      if (iface == null)
      {
        return;
      }

      // Iterates backwards so that removing an interface member does not skip the next one.
      for (int i = iface.Members.Count - 1; i >= 0; i--)
      {
        CodeMemberMethod codemeth = iface.Members[i] as CodeMemberMethod;

        if (!IsMethodAsync(codemeth))
        {
          iface.Members.RemoveAt(i);

          if (client != null)
          {
            RemoveMethod(client, codemeth);
          }
        }
      }
    }

    /// <summary>
    /// Finds the first client method with the same name, the same parameter count, and the same
    /// direction and type name at each position. It removes that method and returns it, or returns
    /// null, so one call removes at most one overload.
    /// </summary>
    private static CodeMemberMethod RemoveMethod(CodeTypeDeclaration client, CodeMemberMethod methodTemplate)
    {
      CodeMemberMethod codemeth;

      foreach (CodeTypeMember member in client.Members)
      {
        codemeth = member as CodeMemberMethod;

        if (codemeth != null && codemeth.Name == methodTemplate.Name && codemeth.Parameters.Count == methodTemplate.Parameters.Count)
        {
          // Check parameters
          CodeParameterDeclarationExpression param1, param2;
          bool match = true;

          for (int i = 0; i < codemeth.Parameters.Count; i++)
          {
            param1 = codemeth.Parameters[i];
            param2 = methodTemplate.Parameters[i];

            if (param1.Direction != param2.Direction || param1.Type.BaseType != param2.Type.BaseType)
            {
              match = false; // CodeMethodReturnType not verified
              break;
            }
          }

          if (!match)
          {
            continue;
          }

          client.Members.Remove(codemeth);

          return codemeth;
        }
      }

      return null;
    }

    /// <summary>
    /// A class counts as a client when any of its base names exactly equals the Name of any
    /// imported contract.
    /// </summary>
    private static bool IsClientClass(CodeTypeDeclaration type, IEnumerable<ContractDescription> contracts)
    {
      if (!type.IsClass)
      {
        return false;
      }

      foreach (CodeTypeReference baseTypeRef in type.BaseTypes)
      {
        foreach (ContractDescription cd in contracts)
        {
          if (baseTypeRef.BaseType == cd.Name)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// A method counts as async when any parameter is an AsyncCallback or an IAsyncResult.
    /// BeginGet(int, AsyncCallback, object) and EndGet(IAsyncResult) qualify, while Get(int) does
    /// not.
    /// </summary>
    private static bool IsMethodAsync(CodeMemberMethod method)
    {
      if (method == null)
      {
        return false;
      }

      foreach (CodeParameterDeclarationExpression param in method.Parameters)
      {
        foreach (Type paramType in _asyncParamTypes)
        {
          if (param.Type.BaseType == paramType.FullName)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Returns the string form of the named argument in the first attribute whose Name matches
    /// exactly, or null when the attribute or the argument is absent.
    /// </summary>
    private static string GetCodeCustomAttrArgumentValue(CodeTypeMember member, string customAttrName, string argumentName)
    {
      foreach (CodeAttributeDeclaration attr in member.CustomAttributes)
      {
        if (attr.Name == customAttrName)
        {
          foreach (CodeAttributeArgument arg in attr.Arguments)
          {
            if (arg.Name == argumentName)
            {
              return arg.Value.ToString();
            }
          }
        }
      }

      return null;
    }

    private static string GetExeVersion()
    {
      // Gives the version of the assembly containing this class, as major.minor.build.revision.
      return Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }

    #endregion Helpers
  }
}
