/*
 * Wraps one parsed C# source text and edits it by replacing the immutable root with rewritten
 * copies: adding and removing usings, inserting fields and members, and moving a #region marker.
 * It also answers editor queries such as which class holds a caret, which methods exist and which
 * symbol lies before a member-access dot. Edits change only _root, while semantic lookups compile
 * _syntaxTree, the tree parsed in the constructor. All instances share one static, lazily built
 * list of metadata references that callers can extend.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Calrerix.Controls.Design;

namespace Calrerix.Studio.Core.Code
{
	public class CSharpCodeModel
	{
    /// <summary>
    /// Parsed once in the constructor and never reassigned here; GetTypeOrSymbolAtPosition compiles
    /// this tree, so its positions refer to the original text.
    /// </summary>
    private SyntaxTree _syntaxTree;
    /// <summary>
    /// Current document root; each edit swaps in a new immutable root, so nodes taken from an
    /// earlier root are not found in later ones.
    /// </summary>
    private CompilationUnitSyntax _root;
    private ECodeFramework _framework;
		
		#region Static code reference members
		
		/// <summary>
		/// Shared by every instance; stays null until first read or first AddMetadataReference,
		/// which then builds the base set with PrepareMetadataReferences.
		/// </summary>
		private static MetadataReference[] _codeReferences;
		
		internal static MetadataReference[] SupportedAssembliesMetadataReferences
		{
			get
			{
				if (_codeReferences == null)
				{
					PrepareMetadataReferences();
				}
				
				return _codeReferences;
			}
		}

    /// <summary>
    /// Appends one reference built from an in-memory assembly image, growing the shared array by
    /// one slot, e.g. from n entries to n + 1 with the new one at index n.
    /// </summary>
    public static void AddMetadataReference(byte[] assemblyRaw, string assemblyName)
    {
      if (_codeReferences == null)
      {
        PrepareMetadataReferences();
      }

      int c = _codeReferences.Length;
      Array.Resize(ref _codeReferences, c + 1);

      _codeReferences[c] = MetadataReference.CreateFromImage(assemblyRaw);
    }

    public static void AddMetadataReference(Stream assemblyStream, string assemblyName)
    {
      if (_codeReferences == null)
      {
        PrepareMetadataReferences();
      }

      int c = _codeReferences.Length;
      Array.Resize(ref _codeReferences, c + 1);

      // The copy is rewound to 0 so the reference reads from the start whatever the caller's
      // stream position was; the path is only a label, e.g. "FS-" + "Shapes" gives "FS-Shapes".
      MemoryStream tmpStream = new MemoryStream();
      assemblyStream.CopyTo(tmpStream);
      tmpStream.Position = 0;
      _codeReferences[c] = MetadataReference.CreateFromStream(tmpStream, properties: default, documentation: null, filePath: "FS-" + assemblyName);
    }
    
    public static void AddMetadataReference(string assemblyFilePath)
    {
      if (_codeReferences == null)
      {
        PrepareMetadataReferences();
      }

      int c = _codeReferences.Length;
      Array.Resize(ref _codeReferences, c + 1);

      // Reads the assembly from disk rather than from memory.
      _codeReferences[c] = MetadataReference.CreateFromFile(assemblyFilePath);
    }

    #endregion

    #region Public members

    public CompilationUnitSyntax SyntaxRoot
    {
      get
      {
        return _root;
      }
    }
    
    public string IndentString { get; set; }

    public string NewLineString { get; set; }

    #endregion

    #region CSharpCodeModel: Constructors

    /// <summary>
    /// Parsing does not stop on syntax errors; the tree still forms, so broken editor text can be
    /// modelled.
    /// </summary>
    public CSharpCodeModel(string code, ECodeFramework framework)
		{
      _syntaxTree = CSharpSyntaxTree.ParseText(code);
      _root = _syntaxTree.GetRoot() as CompilationUnitSyntax;
      _framework = framework;

      // Defaults are a tab and CRLF; NewLineString is what AppendLineAfterBlockStart and
      // CreateField insert.
      IndentString = "\t";
      NewLineString = "\r\n";
    }

    public CSharpCodeModel(StringBuilder code, ECodeFramework framework) : this(code.ToString(), framework)
    {
    }

    #endregion

    #region CSharpCodeModel: Public members
    /// <summary>
    /// Inserts the members at the top of the class. When a region name is given, that #region
    /// directive is detached from its old place and attached as leading trivia of the first new
    /// member, so the region opens directly above them; this needs at least one member, a found
    /// class and a found region.
    /// </summary>
    public void AddMembersToClass(string className, string namespaceName, string regionStartName, params MemberDeclarationSyntax[] members)
    {
      ClassDeclarationSyntax classDeclaration = FindClass(className, namespaceName);
      RegionDirectiveTriviaSyntax regionStart = null;

      if (regionStartName != null)
      {
        classDeclaration = FindClass(className, namespaceName);
        regionStart = FindRegion(classDeclaration, regionStartName);

        members[0] = members[0].WithLeadingTrivia(regionStart.ParentTrivia);

        // The class node is looked up again after each root replacement because the previous
        // instance no longer belongs to _root.
        _root = _root.ReplaceNode(classDeclaration, classDeclaration.RemoveNode(regionStart, SyntaxRemoveOptions.KeepNoTrivia));
        classDeclaration = FindClass(className, namespaceName);
      }

      // The whole class is normalized, so its formatting is rewritten, not just the inserted
      // members.
      _root = _root.ReplaceNode(classDeclaration, classDeclaration.WithMembers(classDeclaration.Members.InsertRange(0, members)).NormalizeWhitespace());
		}
    
    public void AddNodesToRegion(RegionDirectiveTriviaSyntax region, FieldDeclarationSyntax[] fields)
    {
      // The whole document is normalized after the insertion, so all of its formatting is
      // rewritten.
      _root = this.SyntaxRoot.InsertFieldsAfterRegion(region, fields).NormalizeWhitespace();
		}
    
    public void AddUsings(params string[] namespaceNames)
    {
      // Existing usings are not checked, so callers test HasUsing first to avoid duplicates; new
      // directives are added to the compilation unit.
      _root = this.SyntaxRoot.AddUsings(namespaceNames.Select(ns => SyntaxFactory.UsingDirective(SyntaxFactory.IdentifierName(ns))).ToArray());
    }
    
    public SyntaxToken AppendLine(SyntaxToken afterToken, string text = "")
    {
      // Returns a changed copy of the token, its leading trivia replaced by one end-of-line trivia
      // holding text; _root is untouched until the caller places it.
      return afterToken.WithLeadingTrivia(SyntaxFactory.EndOfLine(text));
    }
    
    public void AppendLineAfterBlockStart(SyntaxNode node, bool autoIndent)
    {
      if (node == null) throw new ArgumentNullException("node");

      // Takes the first block in document order, e.g. a method's body rather than a nested block;
      // without a block nothing changes. The node must come from the current _root for the token
      // replacement to apply.
      var firstBlockNode = node.DescendantNodes().FirstOrDefault(n => n.IsKind(SyntaxKind.Block));
      if (firstBlockNode != null)
      {
        var blockStartToken = firstBlockNode.DescendantTokens().FirstOrDefault(t => t.IsKind(SyntaxKind.OpenBraceToken));
        _root = _root.ReplaceToken(blockStartToken, blockStartToken.WithTrailingTrivia(blockStartToken.TrailingTrivia.Add(SyntaxFactory.EndOfLine(this.NewLineString))));
      }
    }

    public FieldDeclarationSyntax CreateField(bool isPublic, bool isStatic, bool isReadOnly, FrameworkElement control, bool withLeadingNewLine)
    {
      if (control == null) throw new ArgumentNullException("control");
      return CreateField(isPublic, isStatic, isReadOnly, control.GetType(), control.Name, withLeadingNewLine);
		}

    /// <summary>
    /// Builds a one-variable field, e.g. isPublic false, isStatic true, type Button with its
    /// namespace already imported and name okButton gives "private static Button okButton;".
    /// </summary>
    public FieldDeclarationSyntax CreateField(bool isPublic, bool isStatic, bool isReadOnly, Type type, string name, bool withLeadingNewLine)
    {
      var root = this.SyntaxRoot;

      List<SyntaxToken> tokens = new List<SyntaxToken>();
      if (isPublic)
      { tokens.Add(SyntaxFactory.Token(SyntaxKind.PublicKeyword)); }
      else
      { tokens.Add(SyntaxFactory.Token(SyntaxKind.PrivateKeyword)); }
      // Modifiers after the first carry a leading space so the keywords do not run together when
      // printed.
      if (isStatic)
      { tokens.Add(SyntaxFactory.Token(SyntaxKind.StaticKeyword).WithLeadingTrivia(SyntaxTriviaList.Create(SyntaxFactory.Space))); }
      if (isReadOnly)
      { tokens.Add(SyntaxFactory.Token(SyntaxKind.ReadOnlyKeyword).WithLeadingTrivia(SyntaxTriviaList.Create(SyntaxFactory.Space))); }

      var result = SyntaxFactory.FieldDeclaration(
        SyntaxFactory.VariableDeclaration(
          SyntaxFactory.ParseTypeName(ParseTypeName(type)).WithLeadingTrivia(SyntaxFactory.Space)   /* The Space is required when splitting the editor content in two lines and removing one space */
          ).AddVariables(
          SyntaxFactory.VariableDeclarator(name).
          WithLeadingTrivia(SyntaxFactory.Space)
          )
        ).AddModifiers(tokens.ToArray());

      // The leading newline is added as whitespace trivia made of NewLineString.
      return withLeadingNewLine ? result.WithLeadingTrivia(SyntaxFactory.Whitespace(this.NewLineString)) : result;
		}
    
    public SyntaxToken FindEolToken(SyntaxNode syntaxNode)
    {
      if (syntaxNode == null) throw new ArgumentNullException("syntaxNode");
      // Returns the first token ending a line, or the default token when none carries end-of-line
      // trivia.
      return syntaxNode.DescendantTokens().FirstOrDefault(t => t.TrailingTrivia.Any(SyntaxKind.EndOfLineTrivia));
		}
    
    /// <summary>
    /// Finds methods in classes defined in the code.
    /// </summary>
    /// <param name="paramTypes">Parameter types whose are used to filter the methods by its signature. You can set it null to avoid this filtering.</param>
    public IEnumerable<string> FindMethods(EMethodType methodTypes, IEnumerable<SyntaxType> paramTypes)
    {
      CompilationUnitSyntax compilationUnit = this.SyntaxRoot;
      List<string> methodsResult = new List<String>();

      // Nested classes are reached by this descendant walk, so each class is scanned only for its
      // own direct methods.
      foreach (ClassDeclarationSyntax classSyntax in compilationUnit.DescendantNodes().OfType<ClassDeclarationSyntax>())
      {
        #region EMethodType.Instance and EMethodType.Static

        foreach (MethodDeclarationSyntax methodDeclaration in classSyntax.Members.OfType<MethodDeclarationSyntax>())
        {
          var isMethodStatic = methodDeclaration.IsStatic();

          // A method is kept when its static-ness matches a requested flag; requesting both
          // Instance and Static keeps every method passing the parameter filter.
          if ((methodTypes.HasFlag(EMethodType.Instance) && !isMethodStatic) ||
              (methodTypes.HasFlag(EMethodType.Static) && isMethodStatic))
          {
            if (methodDeclaration.HasParamTypes(paramTypes))
            {
              methodsResult.Add(methodDeclaration.Identifier.Text);
            }
          }
        }

        #endregion
      }

      // Only method names are sorted; overloads stay as repeated names.
      methodsResult.Sort();

      #region EMethodType.Constructor

      if (methodTypes.HasFlag(EMethodType.Constructor))
      {
        foreach (ConstructorDeclarationSyntax ctorDeclaration in compilationUnit.DescendantNodes().OfType<ConstructorDeclarationSyntax>())
        {
          // Each constructor goes to index 0, so constructors come first in reverse document
          // order, e.g. ctors A then B yield B, A, then the sorted methods; they skip the
          // parameter filter.
          methodsResult.Insert(0, ctorDeclaration.Identifier.Text);
        }
      }

      #endregion

      return methodsResult;
    }

    public void RemoveUsings(params string[] namespaceNames) 
    {
      var root = this.SyntaxRoot;
      foreach (var namespaceName in namespaceNames)
      {
        // Compares the full printed name, removing every matching directive; usings declared
        // inside namespace blocks are left alone.
        root = root.WithUsings(SyntaxFactory.List(root.Usings.Where(u => u.Name.ToString() != namespaceName)));
      }
      _root = root;
    }
    
    public void ReplaceStaticType(string typeNameOld, string typeNameNew)
    {
      // Empty strings are rejected as well as null.
      if (string.IsNullOrEmpty(typeNameOld)) throw new ArgumentNullException("typeNameOld");
      if (string.IsNullOrEmpty(typeNameNew)) throw new ArgumentNullException("typeNameNew");

      ReplaceStaticTypeCore(typeNameOld, typeNameNew, this.SyntaxRoot);
    }

    /// <summary>
    /// Returns the innermost class whose span holds the position, descending through namespace
    /// blocks and nested classes; spans exclude trivia, so a caret on a comment above a class does
    /// not match it.
    /// </summary>
    public ClassDeclarationSyntax GetClassAtPosition(int position)
    {
      CompilationUnitSyntax classSyntax = this.SyntaxRoot;
      if (classSyntax != null)
      {
        foreach (var childNode in classSyntax.Members)
        {
          ClassDeclarationSyntax result = FindInnerClass(position, childNode);
          if (result != null) { return result; }
        }
      }
      return null;
    }

    /// <summary>
    /// Looks at the character before the caret, so position must be at least 1. With "foo." and the
    /// caret after the dot, dotToken is the dot and the returned node is the one holding foo.
    /// </summary>
    public SyntaxNode GetSyntaxLeftOfPosition(int position, out SyntaxToken dotToken)
    {
      var syntaxNode = _root.FindNode(new TextSpan(position - 1, 1), getInnermostNodeForTie: true);
      
      var allNodes = _root.DescendantNodes(new TextSpan(position - 1, 1)).Where(s => s.SpanStart <= position).OrderBy(n => n.SpanStart);

      var lastNodes = allNodes.LastOrDefault();

      dotToken = default;

      if (syntaxNode != null)
      {
        // No completion context inside string or character literals.
        if (syntaxNode.IsKind(SyntaxKind.MultiLineCommentTrivia) || syntaxNode.IsKind(SyntaxKind.SingleLineCommentTrivia) || syntaxNode.IsKind(SyntaxKind.StringLiteralExpression) || syntaxNode.IsKind(SyntaxKind.CharacterLiteralExpression) || syntaxNode.IsKind(SyntaxKind.InterpolatedStringText)) return null;

        // Check if we are in a comment
        var leadingSpan = syntaxNode.GetLeadingTrivia().FullSpan;
        var trailingSpan = syntaxNode.GetTrailingTrivia().FullSpan;

        // A caret inside the trivia attached to the node, such as a comment, also yields null.
        if (leadingSpan.Contains(position - 1) || trailingSpan.Contains(position - 1))
        {
          return null;
        }

        dotToken = syntaxNode.FindToken(position - 1);
        SyntaxToken tokenCursor = dotToken.GetPreviousToken();

        // Account the null-conditional access "XXXX?.$" where XXXX is a token.
        if (tokenCursor.IsKind(SyntaxKind.QuestionToken))
        {
          tokenCursor = tokenCursor.GetPreviousToken();
        }

        if (!tokenCursor.IsKind(SyntaxKind.None))
        {
          syntaxNode = tokenCursor.Parent;
        }

        // Discard a numeric literal
        if (syntaxNode.IsKind(SyntaxKind.NumericLiteralExpression))
        {
          return null;
        }
      }

      return syntaxNode;
		}
    
    public IEnumerable<NamespaceDeclarationSyntax> GetNamespaces()
    {
      var root = this.SyntaxRoot;
      // Only block-scoped namespace declarations match, nested ones included.
      return root.DescendantNodes().OfType<NamespaceDeclarationSyntax>();
		}

    public IEnumerable<TypeDeclarationSyntax> GetTypes()
    {
      var root = this.SyntaxRoot;
      // Matches classes, structs, interfaces and records at any depth; enums and delegates are not
      // type declarations of this kind.
      return root.DescendantNodes().OfType<TypeDeclarationSyntax>();
		}

    public IEnumerable<TypeDeclarationSyntax> GetGlobalTypes()
    {
      var root = this.SyntaxRoot;
      // Same query as GetTypes: every type declaration at any depth, nested ones included.
      return root.DescendantNodes().OfType<TypeDeclarationSyntax>();
    }

    public bool IsStatic(ClassDeclarationSyntax classSyntax)
    {
      if (classSyntax == null) throw new ArgumentNullException("classSyntax");
      
      return classSyntax.IsStatic();
    }

    public bool IsStatic(MethodDeclarationSyntax methodSyntax)
    {
      if (methodSyntax == null) throw new ArgumentNullException("methodSyntax");
      
      return methodSyntax.IsStatic();
    }

    public ClassDeclarationSyntax FindClass(string className, string namespaceName)
    {
      SyntaxNode rootSyntax = null;
      
      // Without a namespace the whole file is searched, so a class in any namespace, or a nested
      // class, can match.
      if (string.IsNullOrEmpty(namespaceName))
      {
        rootSyntax = SyntaxRoot;
      }
      else
      {
        // The namespace matches only on its full declared text, so "B" declared inside "A" does
        // not match "A.B".
        rootSyntax = SyntaxRoot.DescendantNodes().OfType<NamespaceDeclarationSyntax>().FirstOrDefault(n => n.Name.ToString() == namespaceName);
      }

      if (rootSyntax != null)
      {
        // The first match in document order wins, so an outer class comes before a nested class of
        // the same name.
        return rootSyntax.DescendantNodes().OfType<ClassDeclarationSyntax>().FirstOrDefault(c => c.Identifier.ToString() == className);
      }

      return null;
		}

    public RegionDirectiveTriviaSyntax FindRegion(ClassDeclarationSyntax classSyntax, string regionName)
    {
      // A null name becomes empty and other names are trimmed; a whitespace-only name is kept as
      // given.
      if (regionName == null) regionName = String.Empty;
      else if (!string.IsNullOrWhiteSpace(regionName)) regionName = regionName.Trim();

      if (classSyntax != null)
      {
        // Region directives are structured trivia, so the walk must descend into trivia to see
        // them.
        return classSyntax.DescendantNodes(default, true).OfType<RegionDirectiveTriviaSyntax>().FirstOrDefault(r => CompareRegionName(r, regionName));
      }

      return this.SyntaxRoot.DescendantNodes(default, true).OfType<RegionDirectiveTriviaSyntax>().FirstOrDefault(r => CompareRegionName(r, regionName));
    }

    public string GetCode(bool normalizeWhitespace)
    {
      if (normalizeWhitespace)
      {
        // The checksum only sets metadata on the text object; the returned string is unaffected.
        // Null is returned when the parsed root is not a compilation unit.
        return this._root?.NormalizeWhitespace()
          .GetText(encoding: null, checksumAlgorithm: SourceHashAlgorithm.Sha1)
          .ToString();
      }
      else
      {
        return this._root?.GetText(encoding: null, checksumAlgorithm: SourceHashAlgorithm.Sha1)
          .ToString();
      }
    }

    public bool HasUsing(string namespaceName)
    {
      if (this._root == null) return false;
      // Exact, case-sensitive match against top-level usings only.
      return _root.Usings.Any(u => u.Name.ToString() == namespaceName);
    }

    public ISymbol GetTypeOrSymbolAtPosition(int position, IEnumerable<SyntaxTree> syntaxTrees, out SyntaxToken? followToken)
    {
      followToken = null;

      // A fresh compilation is built on every call from the shared references, this model's parsed
      // tree and the caller's trees, which must not include this tree again.
      var compilation = CSharpCompilation.Create("FormDesigner-CurrentCode")
        .AddReferences(SupportedAssembliesMetadataReferences)
        .AddSyntaxTrees(_syntaxTree)
        .AddSyntaxTrees(syntaxTrees);
      var semanticModel = compilation.GetSemanticModel(_syntaxTree);

      SyntaxToken tokenCursor;
      // Tokens come from _root while the semantic model belongs to _syntaxTree, so this lookup
      // assumes no edit has replaced the root yet.
      var syntaxNode = GetSyntaxLeftOfPosition(position, out tokenCursor);
      if (syntaxNode == null || tokenCursor.IsKind(SyntaxKind.None))
      {
        return null;
      }

      SyntaxToken startToken = tokenCursor;

      // Walk back to the member access dot
      while (!tokenCursor.IsKind(SyntaxKind.DotToken))
      {
        // Braces, colons, semicolons and assignment show the caret is not in a member-access
        // chain, so no symbol is looked up.
        if (tokenCursor.IsKind(SyntaxKind.OpenBraceToken) || tokenCursor.IsKind(SyntaxKind.CloseBraceToken) || tokenCursor.IsKind(SyntaxKind.ColonColonToken) ||
            tokenCursor.IsKind(SyntaxKind.ColonToken) || tokenCursor.IsKind(SyntaxKind.SemicolonToken) || tokenCursor.IsKind(SyntaxKind.EqualsToken))
        {
          return null;
        }

        tokenCursor = tokenCursor.GetPreviousToken();
        syntaxNode = tokenCursor.Parent;
      }

      // For "list.Co" with the caret after Co, the start token is Co and is handed back as
      // followToken; with the caret right after the dot there is none.
      if (!startToken.IsKind(SyntaxKind.DotToken))
      {
        followToken = startToken;
      }

      tokenCursor = tokenCursor.GetPreviousToken();
      if (tokenCursor.IsKind(SyntaxKind.QuestionToken))
      {
        tokenCursor = tokenCursor.GetPreviousToken();
      }

      // The node left of the dot is resolved, e.g. list in "list.Co".
      syntaxNode = tokenCursor.Parent;
      if (syntaxNode.IsKind(SyntaxKind.NumericLiteralExpression))
      {
        return null;
      }

      // A bound symbol is preferred; otherwise the expression's type is returned unless it failed
      // to bind.
      var symbolInfo = semanticModel.GetSymbolInfo(syntaxNode);
      if (symbolInfo.Symbol != null)
      {
        return symbolInfo.Symbol;
      }

      var typeInfo = semanticModel.GetTypeInfo(syntaxNode);
      if (typeInfo.Type != null && typeInfo.Type.TypeKind != TypeKind.Error)
      {
        return typeInfo.Type;
      }

      return null;
    }
    #endregion

    #region CSharpCodeModel: Private members

    private bool CompareRegionName(RegionDirectiveTriviaSyntax regionSyntax, string regionName)
    {
      if (regionSyntax != null)
      {
        // Calrerix.DataAccess.OnDemand keeps IndentString different that that from Visual Studio so is necesary to normalize
        SyntaxToken childToken = regionSyntax.NormalizeWhitespace().DescendantTokens().FirstOrDefault(t => t.IsKind(SyntaxKind.EndOfDirectiveToken));

        if (childToken.HasLeadingTrivia)
        {
          // A region's name is held as leading trivia of its end-of-directive token, so that text
          // is compared exactly, case included, with the prepared name.
          return childToken.LeadingTrivia.ToString() == regionName;
        }
      }
      return false;
    }

    private ClassDeclarationSyntax FindInnerClass(int position, MemberDeclarationSyntax parentNode)
    {
      // A namespace gives null when no child contains the position; a class gives its deepest
      // containing nested class or itself.
      if (parentNode.Span.Contains(position))
      {
        switch (parentNode.Kind())
        {
          #region SyntaxKind.NamespaceDeclaration

          case SyntaxKind.NamespaceDeclaration:
            var nsParentNode = parentNode as NamespaceDeclarationSyntax;
            foreach (var childNode in nsParentNode.Members)
            {
              ClassDeclarationSyntax result = FindInnerClass(position, childNode);
              if (result != null) { return result; }
            }
            break;

          #endregion

          #region SyntaxKind.ClassDeclaration

          case SyntaxKind.ClassDeclaration:
            var classParentNode = parentNode as ClassDeclarationSyntax;
            foreach (var childNode in classParentNode.Members)
            {
              ClassDeclarationSyntax result = FindInnerClass(position, childNode);
              if (result != null) { return result; }
            }
            return classParentNode;

            #endregion
        }
      }

      return null;
    }

    private string ParseTypeName(Type type)
    {
      string typeNamespace = type.Namespace;
      // Under Silverlight every ".Silverlight" is removed for the using check, e.g.
      // "Calrerix.Forms.Silverlight.Input" becomes "Calrerix.Forms.Input".
      if (_framework == ECodeFramework.Silverlight && typeNamespace.StartsWith("Calrerix.Forms.Silverlight"))
      {
        typeNamespace = typeNamespace.Replace(".Silverlight", "");
      }

      // The short name is used only when that namespace is imported; otherwise FullName, built
      // from the type's own namespace, is written.
      if (this.HasUsing(typeNamespace))
      {
        return type.Name;
      }
      else
      {
        return type.FullName;
      }
    }

    private static void PrepareMetadataReferences()
    {
      // References come from the directory of the running runtime, with the WPF assemblies in its
      // WPF subfolder.
      string runtimeDirectory = RuntimeEnvironment.GetRuntimeDirectory();
      _codeReferences = new MetadataReference[]{
        MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "mscorlib.dll")),
        MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.Core.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.IdentityModel.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.IdentityModel.Selectors.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.IdentityModel.Services.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.Net.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.Linq.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.ServiceModel.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.ServiceModel.Web.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.Xml.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.Xml.Linq.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.Windows.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.Xaml.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.Runtime.Serialization.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "System.ServiceModel.dll")),
        // WPF
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "WPF", "WindowsBase.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "WPF", "PresentationCore.dll")),
				MetadataReference.CreateFromFile(Path.Combine(runtimeDirectory, "WPF", "PresentationFramework.dll"))
			};

		}

    private void ReplaceStaticTypeCore(string typeNameOld, string typeNameNew, SyntaxNode syntaxRoot)
    {
      // The whole root is rewritten, so nodes held from before the call are stale afterwards.
      _root = _root.ReplaceTypeName(syntaxRoot, typeNameOld, typeNameNew);
    }

    #endregion
  }
}
