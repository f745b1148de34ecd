using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Calrerix.Controls.Design;
using System.Windows;
using System.Xml.Linq;

namespace Calrerix.Studio.Core.Code {
    public class CSharpCodeServices {
        #region Private Fields...

        private SyntaxTree _syntaxTree;
        private CompilationUnitSyntax _root;
        private ECodeFramework _framework;

        #endregion


        #region Public Properties...

        public CompilationUnitSyntax SyntaxRoot {
            get {
                return _root;
            }
        }
        public string IndentString {
            get;
            set;
        }
        public string NewLineString {
            get;
            set;
        }

        #endregion


        public CSharpCodeServices(string code, ECodeFramework framework) {
            _syntaxTree = CSharpSyntaxTree.ParseText(code);
            _root = _syntaxTree.GetRoot() as CompilationUnitSyntax;
            this._framework = framework;
            this.IndentString = "\t";
            this.NewLineString = "\r\n";
        }
        public CSharpCodeServices(StringBuilder code, ECodeFramework framework)
            : this(code.ToString(), framework) {
        }


        #region Public Methods...

        /// <summary>
        /// Adds the members to class.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="namespaceName">Name of the namespace.</param>
        /// <param name="regionStartName">Name of the region start.</param>
        /// <param name="members">The members.</param>
        public void AddMembersToClass(string className, string namespaceName, string regionStartName, params MemberDeclarationSyntax[] members) {
            ClassDeclarationSyntax classDeclaration = null;
            RegionDirectiveTriviaSyntax rds = null;

            // Store region for later. If found, we need to add the class trivia to first member after the insert,
            // otherwise our region would end up before the members we insert.
            if (regionStartName != null) {
                // Find class declaration (which also has our region defined).
                classDeclaration = FindClass(className, namespaceName);

                // Find region start name in class.
                rds = FindRegion(classDeclaration, regionStartName);

                // Store trivia from region for later.
                members[0] = members[0].WithLeadingTrivia(rds.ParentTrivia);

                // Remove from class
                _root = _root.ReplaceNode(
                    classDeclaration,
                    classDeclaration.RemoveNode(rds, SyntaxRemoveOptions.KeepNoTrivia)
                    );

                // Re-require class sine its modified
                classDeclaration = FindClass(className, namespaceName);
            } else {
                classDeclaration = FindClass(className, namespaceName);
            }

            _root = _root.ReplaceNode(
                classDeclaration,
                classDeclaration
                    .WithMembers(
                        classDeclaration.Members.InsertRange(0, members))
                    .NormalizeWhitespace("    ", "\r\n")
            );
        }

        /// <summary>
        /// Adds the usings.
        /// </summary>
        /// <param name="namespaceNames">The namespaceNames.</param>
        public void AddUsings(params string[] namespaceNames) {
            _root = SyntaxRoot.AddUsings(
                                    namespaceNames.Select(ns =>
                                        SyntaxFactory.UsingDirective(
                                            SyntaxFactory.IdentifierName(ns)))
                                            .ToArray());
        }

        /// <summary>
        /// Appends a new line.
        /// </summary>
        /// <param name="afterToken">The token to append the new line leading trivia to.</param>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public SyntaxToken AppendLine(SyntaxToken afterToken, string text = "") {
            return afterToken.WithLeadingTrivia(new SyntaxTrivia[] { SyntaxFactory.EndOfLine(text) });
        }
        public void AppendLineAfterBlockStart(SyntaxNode node, bool autoIndent) {
            if (node == null) throw new ArgumentNullException("node");

            // Find the root block node
            var blockNode = node.DescendantNodes().FirstOrDefault(n => n.Kind() == SyntaxKind.Block);

            if (blockNode != null) {
                // Locate the FIRST token '{'
                var blockStartToken = blockNode.DescendantTokens().FirstOrDefault(t => t.Kind() == SyntaxKind.OpenBraceToken);

                // Add "EOL" trivia after open brace
                var newBraceToken = blockStartToken.WithTrailingTrivia(blockStartToken.TrailingTrivia.Add(SyntaxFactory.EndOfLine(this.NewLineString)));

                this._root = this._root.ReplaceToken(blockStartToken, newBraceToken);
            }
        }

        /// <summary>
        /// Creates a field declaration using the type and name of the specified control.
        /// </summary>
        /// <param name="isPublic">if set to <c>true</c> [is public].</param>
        /// <param name="isStatic">if set to <c>true</c> [is static].</param>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        /// <param name="control">The control.</param>
        /// <param name="withLeadingNewLine">Specify if the returned node should have a leading new line.</param>
        /// <returns></returns>
        public FieldDeclarationSyntax CreateField(bool isPublic, bool isStatic, bool isReadOnly, FrameworkElement control, bool withLeadingNewLine) {
            if (control == null) throw new ArgumentNullException("control");

            return this.CreateField(isPublic, isStatic, isReadOnly, control.GetType(), control.Name, withLeadingNewLine);
        }

        /// <summary>
        /// Creates a field declaration using the type and name of the specified control.
        /// </summary>
        /// <param name="isPublic">if set to <c>true</c> [is public].</param>
        /// <param name="isStatic">if set to <c>true</c> [is static].</param>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="withLeadingNewLine">Specify if the returned node should have a leading new line.</param>
        /// <returns></returns>
        public FieldDeclarationSyntax CreateField(bool isPublic, bool isStatic, bool isReadOnly, Type type, string name, bool withLeadingNewLine) {
            CompilationUnitSyntax unitSyntax = this.SyntaxRoot;

            // Field declaration
            List<SyntaxToken> modifiers = new List<SyntaxToken>();
            if (isPublic)
                modifiers.Add(SyntaxFactory.Token(SyntaxKind.PublicKeyword));
            else
                modifiers.Add(SyntaxFactory.Token(SyntaxKind.PrivateKeyword));

            if (isStatic)
                modifiers.Add(SyntaxFactory.Token(SyntaxKind.StaticKeyword).WithLeadingTrivia(new SyntaxTrivia[] { SyntaxFactory.Space }));

            if (isReadOnly)
                modifiers.Add(SyntaxFactory.Token(SyntaxKind.ReadOnlyKeyword).WithLeadingTrivia(new SyntaxTrivia[] { SyntaxFactory.Space }));


            // Type of the field
            TypeSyntax typeSyntax = SyntaxFactory.ParseTypeName(this.ParseTypeName(type))
                                                    .WithLeadingTrivia(new SyntaxTrivia[] { SyntaxFactory.Space });

            // Compose variable declaration
            VariableDeclarationSyntax variableDeclaration =
                SyntaxFactory.VariableDeclaration(typeSyntax)
                             .AddVariables(
                                SyntaxFactory.VariableDeclarator(name)
                                .WithLeadingTrivia(new SyntaxTrivia[] { SyntaxFactory.Space }));


            // Compose complete field declaration with new control
            FieldDeclarationSyntax field =
                SyntaxFactory.FieldDeclaration(variableDeclaration)
                             .AddModifiers(modifiers.ToArray());

            // Add new line trivia
            if (withLeadingNewLine)
                return field.WithLeadingTrivia(new SyntaxTrivia[] { SyntaxFactory.Whitespace(this.NewLineString) });
            else
                return field;
        }

        /// <summary>
        /// Finds the first token followed by trivia of the kind SyntaxKind.EndOfLineTrivia.
        /// </summary>
        /// <param name="syntaxNode">The syntax node to search.</param>
        /// <returns></returns>
        public SyntaxToken FindEolToken(SyntaxNode syntaxNode) {
            if (syntaxNode == null) throw new ArgumentNullException("syntaxNode");

            return syntaxNode.ChildTokens().FirstOrDefault(t => t.TrailingTrivia.Any(tr => tr.Kind() == SyntaxKind.EndOfLineTrivia));
        }

        /// <summary>
        /// Finds the methods matching the paramTypes.
        /// </summary>
        /// <param name="methodTypes">The method types.</param>
        /// <param name="paramTypes">The param types.</param>
        /// <returns></returns>
        public IEnumerable<string> FindMethods(EMethodType methodTypes, IEnumerable<SyntaxType> paramTypes) {
            CompilationUnitSyntax unitSyntax = this.SyntaxRoot;
            List<string> methodsLookup = new List<string>();

            // Find all ClassDeclarations
            foreach (ClassDeclarationSyntax csDecl in unitSyntax.DescendantNodes().OfType<ClassDeclarationSyntax>()) {

                // Find all MethodDeclarations in class
                IEnumerable<MethodDeclarationSyntax> methodDecls = csDecl.Members.OfType<MethodDeclarationSyntax>();

                // Loop methods and add them
                foreach (MethodDeclarationSyntax methodSyntax in methodDecls) {
                    bool isStatic = methodSyntax.IsStatic();

                    if (!(!methodTypes.HasFlag(EMethodType.Instance) || isStatic)
                        || ((methodTypes.HasFlag(EMethodType.Static) & isStatic))) {
                        if (methodSyntax.HasParamTypes(paramTypes))
                            methodsLookup.Add(methodSyntax.Identifier.Text);
                    }
                }
            }

            methodsLookup.Sort();

            // Add constructor as first item in menu
            if (methodTypes.HasFlag(EMethodType.Constructor)) {
                foreach (ConstructorDeclarationSyntax cts in unitSyntax.DescendantNodes().OfType<ConstructorDeclarationSyntax>()) {
                    methodsLookup.Insert(0, cts.Identifier.Text);
                }
            }

            return methodsLookup;
        }

        /// <summary>
        /// Adds the nodes to region.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="fields">The fields.</param>
        public void AddNodesToRegion(RegionDirectiveTriviaSyntax region, FieldDeclarationSyntax[] fields) {
            // Add field declaration to field region
            this._root = this._root.InsertFieldsAfterRegion(region, fields)
                            // Reformat code
                            .NormalizeWhitespace("    ", "\r\n");
        }

        /// <summary>
        /// Removes the usings.
        /// </summary>
        /// <param name="namespaceNames">The namespaceNames.</param>
        public void RemoveUsings(params string[] namespaceNames) {
            CompilationUnitSyntax unitSyntax = this.SyntaxRoot;


            foreach (string namespaceName in namespaceNames) {
                unitSyntax = unitSyntax.WithUsings(SyntaxFactory.List(unitSyntax.Usings.Where(u => u.Name.ToString() != namespaceName)));
            }

            this._root = unitSyntax;
        }

        /// <summary>
        /// Replaces all references to an existing type to reference another type instead.
        /// </summary>
        /// <param name="typeOld"></param>
        /// <param name="typeNew"></param>
        public void ReplaceStaticType(Type typeOld, Type typeNew) {
            if (typeOld == null) throw new ArgumentNullException("typeOld");
            if (typeNew == null) throw new ArgumentNullException("typeNew");

            this.ReplaceStaticType(typeOld.FullName, typeNew.FullName);
        }
        /// <summary>
        /// Replaces all references to an existing type to reference another type instead.
        /// </summary>
        /// <param name="typeNameOld"></param>
        /// <param name="typeNameNew"></param>
        public void ReplaceStaticType(string typeNameOld, string typeNameNew) {
            if (string.IsNullOrEmpty(typeNameOld)) throw new ArgumentNullException("typeNameOld");
            if (string.IsNullOrEmpty(typeNameNew)) throw new ArgumentNullException("typeNameNew");

            this.ReplaceStaticTypeCore(typeNameOld, typeNameNew, this.SyntaxRoot);
        }

        /// <summary>
        /// Gets the found class based at the specified position. Null is returned if nothing is found.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        public ClassDeclarationSyntax GetClassAtPosition(int position) {
            var root = this.SyntaxRoot;

            if (root != null) {
                foreach (var member in root.Members) {
                    ClassDeclarationSyntax csResult = this.FindInnerClass(position, member);

                    if (csResult != null)
                        return csResult;
                }
            }

            return null;
        }
        public ClassDeclarationSyntax GetSyntaxNodeAtPosition(int position, SyntaxKind nodeKind) {
            var root = this.SyntaxRoot;

            foreach (var node in root.DescendantNodes().Reverse()) {
                System.Diagnostics.Debug.WriteLine(node.ToString());

                if (node.Span.Contains(position)) {
                    foreach (var parentNode in node.AncestorsAndSelf(true)) {
                        System.Diagnostics.Debug.WriteLine(parentNode.ToString());

                        if (parentNode.Kind() == nodeKind)
                            return parentNode as ClassDeclarationSyntax;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the specified class is declared as static.
        /// </summary>
        /// <param name="classSyntax">The class syntax.</param>
        /// <returns></returns>
        public bool IsStatic(ClassDeclarationSyntax classSyntax) {
            if (classSyntax == null) throw new ArgumentNullException("classSyntax");

            return classSyntax.IsStatic();
        }
        /// <summary>
        /// Determines whether the specified method is declared as static.
        /// </summary>
        /// <param name="methodSyntax">The method syntax.</param>
        /// <returns></returns>
        public bool IsStatic(MethodDeclarationSyntax methodSyntax) {
            if (methodSyntax == null) throw new ArgumentNullException("methodSyntax");

            return methodSyntax.IsStatic();
        }

        #endregion


        #region Finding / Searching methods...

        /// <summary>
        /// Finds the class.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="namespaceName">Name of the namespace.</param>
        /// <returns></returns>
        public ClassDeclarationSyntax FindClass(string className, string namespaceName) {
            // Find class declaration (located in our namespace)
            SyntaxNode parent = this.SyntaxRoot;


            // Optional to remove: Named namespace, else check any namespace (this might be too slow, as its a recursive operation),
            // or maybe only in the background..
            if (!string.IsNullOrEmpty(namespaceName))
                parent = parent.DescendantNodes()
                                .OfType<NamespaceDeclarationSyntax>()
                                .FirstOrDefault(n => n.Name.ToString() == namespaceName);

            if (parent != null)
                return parent.DescendantNodes()
                                .OfType<ClassDeclarationSyntax>()
                                .FirstOrDefault(c => c.Identifier.ToString() == className);

            return null;
        }

        /// <summary>
        /// Finds the region in class.
        /// </summary>
        /// <param name="classSyntax">The class synatx.</param>
        /// <param name="regionName">Name of the region.</param>
        /// <returns></returns>
        public RegionDirectiveTriviaSyntax FindRegion(ClassDeclarationSyntax classSyntax, string regionName) {
            // Make sure we have a string to compare...
            if (regionName == null)
                regionName = string.Empty;
            else if (!string.IsNullOrWhiteSpace(regionName))
                regionName = regionName.Trim();

            // Find class declaration (which also has our region defined).
            if (classSyntax != null) {

                // Find region start name in class.
                return classSyntax.DescendantNodes(null, true)
                                                            .OfType<RegionDirectiveTriviaSyntax>()
                                                            .FirstOrDefault(r => this.CompareRegionName(r, regionName));
            } else {
                // Find region start name in class.
                return this.SyntaxRoot.DescendantNodes(null, true)
                                                            .OfType<RegionDirectiveTriviaSyntax>()
                                                            .FirstOrDefault(r => this.CompareRegionName(r, regionName));
            }
        }


        /// <summary>
        /// Gets the resulting code.
        /// </summary>
        /// <param name="normalizeWhitespace">If true the whitespace of the code is normalized.</param>
        /// <returns></returns>
        public string GetCode(bool normalizeWhitespace) {
            if (normalizeWhitespace) {
                return _root?.NormalizeWhitespace("    ", "\r\n").GetText().ToString();
            } else {
                return _root?.GetText().ToString();
            }
        }

        #endregion


        #region Testing...

        private bool CompareRegionName(RegionDirectiveTriviaSyntax regionSyntax, string regionName) {
            if (regionSyntax != null) {
                var col = regionSyntax.NormalizeWhitespace().ChildTokens();
                var regionTrivia = col.FirstOrDefault(t => t.Kind() == SyntaxKind.EndOfDirectiveToken);

                return regionTrivia.HasLeadingTrivia && regionTrivia.LeadingTrivia.ToString() == regionName;
            } else {
                return false;
            }
        }

        #endregion


        #region Private Methods...

        private ClassDeclarationSyntax FindInnerClass(int position, MemberDeclarationSyntax parentNode) {
            if (parentNode.Span.Contains(position)) {
                switch (parentNode.Kind()) {
                    case SyntaxKind.ClassDeclaration:
                        var csDecl = parentNode as ClassDeclarationSyntax;

                        foreach (var member in csDecl.Members) {
                            ClassDeclarationSyntax csResult = this.FindInnerClass(position, member);

                            if (csResult != null)
                                return csResult;
                        }

                        return csDecl;

                    case SyntaxKind.NamespaceDeclaration:
                        var nsDecl = parentNode as NamespaceDeclarationSyntax;

                        foreach (var member in nsDecl.Members) {
                            ClassDeclarationSyntax csResult = this.FindInnerClass(position, member);

                            if (csResult != null)
                                return csResult;
                        }
                        break;
                }
            }

            return null;
        }

        public bool HasUsing(string namespaceName) {
            if (_root == null) return false;

            return _root.Usings.Any(u => u.Name.ToString() == namespaceName);
        }

        private string ParseTypeName(Type type) {
            string typeNamespace = type.Namespace;

            if (_framework == ECodeFramework.Silverlight && typeNamespace.StartsWith("Calrerix.Forms.Silverlight")) {
                typeNamespace = typeNamespace.Replace(".Silverlight", "");
            }

            if (this.HasUsing(typeNamespace)) {
                return type.Name;
            } else {
                return type.FullName;
            }
        }

        /// <summary>
        /// Replaces the static type core.
        /// </summary>
        /// <param name="typeNameOld">The type name old.</param>
        /// <param name="typeNameNew">The type name new.</param>
        /// <param name="syntaxRoot">The syntax root.</param>
        private void ReplaceStaticTypeCore(string typeNameOld, string typeNameNew, SyntaxNode syntaxRoot) {
            this._root = this._root.ReplaceTypeName(syntaxRoot, typeNameOld, typeNameNew);
        }

        #endregion

    }

}
