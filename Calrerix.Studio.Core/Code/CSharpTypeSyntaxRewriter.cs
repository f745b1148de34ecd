/*
 * Rewrites a C# syntax tree through Roslyn's CSharpSyntaxRewriter. A caller builds it with an old
 * and a new type name, calls Visit on a node, usually the compilation unit, and gets back a tree
 * that may be a new one. The base class walks every child node and token and dispatches to the
 * matching Visit override. Nearly every override here hands straight back to the base, so the only
 * edit these overrides make is removing empty statements that sit directly in a block or switch
 * section. Structured trivia is not entered, so doc comments and preprocessor directives come back
 * as they went in. The class also keeps one shared pair of metadata references, built from the
 * core library and from the assembly that defines FrameworkElement.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;


namespace Calrerix.Studio.Core.Code
{
    /// <summary>
    /// Each Visit override receives an immutable node and returns what takes its place: the same
    /// instance keeps it, a new node replaces it, and null removes it when the node is an element
    /// of a syntax list.
    /// </summary>
    class CSharpTypeSyntaxRewriter : CSharpSyntaxRewriter
    {
        /// <summary>
        /// Built once when the type is initialized and shared by every instance. Each reference is
        /// read from the file at the loaded assembly's Location, so an assembly with no file
        /// location would make CreateFromFile throw while the type initializes.
        /// </summary>
        static readonly MetadataReference[] _references = new MetadataReference[] {
            MetadataReference.CreateFromFile(typeof(object).Assembly.Location),
            MetadataReference.CreateFromFile(typeof(System.Windows.FrameworkElement).Assembly.Location)
        };
        /// <summary>
        /// Type name handed in as the first constructor argument; it is stored as given, with no
        /// check for null or for an empty value.
        /// </summary>
        private readonly string _typeNameOld;
        /// <summary>
        /// Type name handed in as the second constructor argument; like the old name, it is stored
        /// without validation.
        /// </summary>
        private readonly string _typeNameNew;
        /// <summary>
        /// Passing visitIntoStructuredTrivia false makes the base rewriter return structured trivia
        /// (doc comments, directives) untouched instead of descending into it.
        /// </summary>
        public CSharpTypeSyntaxRewriter(string typeNameOld, string typeNameNew) : base(visitIntoStructuredTrivia: false) {
            _typeNameNew = typeNameNew;
            _typeNameOld = typeNameOld;
        }


        /// <summary>
        /// Like most overrides in this class, this one only delegates to the base, which visits
        /// each child and rebuilds the node only when some child came back changed; otherwise the
        /// same instance is returned.
        /// </summary>
        public override SyntaxNode VisitAccessorDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.AccessorDeclarationSyntax node) {
            return base.VisitAccessorDeclaration(node);
        }

        /// <summary>
        /// For a name such as global::System.String, the base visits the alias and then the
        /// right-hand name. The identifier tokens come back with their text unchanged.
        /// </summary>
        public override SyntaxNode VisitAliasQualifiedName(Microsoft.CodeAnalysis.CSharp.Syntax.AliasQualifiedNameSyntax node) {
            return base.VisitAliasQualifiedName(node);
        }

        public override SyntaxNode VisitAnonymousMethodExpression(Microsoft.CodeAnalysis.CSharp.Syntax.AnonymousMethodExpressionSyntax node) {
            return base.VisitAnonymousMethodExpression(node);
        }

        public override SyntaxNode VisitAnonymousObjectCreationExpression(Microsoft.CodeAnalysis.CSharp.Syntax.AnonymousObjectCreationExpressionSyntax node) {
            return base.VisitAnonymousObjectCreationExpression(node);
        }

        public override SyntaxNode VisitAccessorList(Microsoft.CodeAnalysis.CSharp.Syntax.AccessorListSyntax node) {
            return base.VisitAccessorList(node);
        }

        public override SyntaxNode VisitAnonymousObjectMemberDeclarator(Microsoft.CodeAnalysis.CSharp.Syntax.AnonymousObjectMemberDeclaratorSyntax node) {
            return base.VisitAnonymousObjectMemberDeclarator(node);
        }

        public override SyntaxNode VisitArgument(Microsoft.CodeAnalysis.CSharp.Syntax.ArgumentSyntax node) {
            return base.VisitArgument(node);
        }

        public override SyntaxNode VisitArgumentList(Microsoft.CodeAnalysis.CSharp.Syntax.ArgumentListSyntax node) {
            return base.VisitArgumentList(node);
        }

        public override SyntaxNode VisitArrayCreationExpression(Microsoft.CodeAnalysis.CSharp.Syntax.ArrayCreationExpressionSyntax node) {
            return base.VisitArrayCreationExpression(node);
        }

        public override SyntaxNode VisitArrayRankSpecifier(Microsoft.CodeAnalysis.CSharp.Syntax.ArrayRankSpecifierSyntax node) {
            return base.VisitArrayRankSpecifier(node);
        }

        /// <summary>
        /// For int[,] the base visits the element type first and then each rank specifier, so a
        /// type name used as an array element is reached through the identifier or generic name
        /// overrides.
        /// </summary>
        public override SyntaxNode VisitArrayType(Microsoft.CodeAnalysis.CSharp.Syntax.ArrayTypeSyntax node) {
            return base.VisitArrayType(node);
        }

        public override SyntaxNode VisitArrowExpressionClause(Microsoft.CodeAnalysis.CSharp.Syntax.ArrowExpressionClauseSyntax node) {
            return base.VisitArrowExpressionClause(node);
        }

        public override SyntaxNode VisitAssignmentExpression(Microsoft.CodeAnalysis.CSharp.Syntax.AssignmentExpressionSyntax node) {
            return base.VisitAssignmentExpression(node);
        }

        public override SyntaxNode VisitAttribute(Microsoft.CodeAnalysis.CSharp.Syntax.AttributeSyntax node) {
            return base.VisitAttribute(node);
        }

        public override SyntaxNode VisitAttributeArgument(Microsoft.CodeAnalysis.CSharp.Syntax.AttributeArgumentSyntax node) {
            return base.VisitAttributeArgument(node);
        }

        public override SyntaxNode VisitAttributeArgumentList(Microsoft.CodeAnalysis.CSharp.Syntax.AttributeArgumentListSyntax node) {
            return base.VisitAttributeArgumentList(node);
        }

        public override SyntaxNode VisitAttributeList(Microsoft.CodeAnalysis.CSharp.Syntax.AttributeListSyntax node) {
            return base.VisitAttributeList(node);
        }

        public override SyntaxNode VisitAttributeTargetSpecifier(Microsoft.CodeAnalysis.CSharp.Syntax.AttributeTargetSpecifierSyntax node) {
            return base.VisitAttributeTargetSpecifier(node);
        }

        public override SyntaxNode VisitAwaitExpression(Microsoft.CodeAnalysis.CSharp.Syntax.AwaitExpressionSyntax node) {
            return base.VisitAwaitExpression(node);
        }

        /// <summary>
        /// Directive nodes live inside structured trivia, which this rewriter does not enter. This
        /// override runs only when a caller passes such a node to Visit directly.
        /// </summary>
        public override SyntaxNode VisitBadDirectiveTrivia(Microsoft.CodeAnalysis.CSharp.Syntax.BadDirectiveTriviaSyntax node) {
            return base.VisitBadDirectiveTrivia(node);
        }

        public override SyntaxNode VisitBaseExpression(Microsoft.CodeAnalysis.CSharp.Syntax.BaseExpressionSyntax node) {
            return base.VisitBaseExpression(node);
        }

        public override SyntaxNode VisitBaseList(Microsoft.CodeAnalysis.CSharp.Syntax.BaseListSyntax node) {
            return base.VisitBaseList(node);
        }

        public override SyntaxNode VisitBinaryExpression(Microsoft.CodeAnalysis.CSharp.Syntax.BinaryExpressionSyntax node) {
            return base.VisitBinaryExpression(node);
        }

        /// <summary>
        /// A block holds its statements in a syntax list, so a null returned for one of them drops
        /// it from the list. This is how an empty statement disappears, for example { a(); ; }
        /// becomes { a(); }.
        /// </summary>
        public override SyntaxNode VisitBlock(Microsoft.CodeAnalysis.CSharp.Syntax.BlockSyntax node) {
            return base.VisitBlock(node);
        }

        public override SyntaxNode VisitBracketedArgumentList(Microsoft.CodeAnalysis.CSharp.Syntax.BracketedArgumentListSyntax node) {
            return base.VisitBracketedArgumentList(node);
        }

        public override SyntaxNode VisitBracketedParameterList(Microsoft.CodeAnalysis.CSharp.Syntax.BracketedParameterListSyntax node) {
            return base.VisitBracketedParameterList(node);
        }

        public override SyntaxNode VisitBreakStatement(Microsoft.CodeAnalysis.CSharp.Syntax.BreakStatementSyntax node) {
            return base.VisitBreakStatement(node);
        }

        public override SyntaxNode VisitCaseSwitchLabel(Microsoft.CodeAnalysis.CSharp.Syntax.CaseSwitchLabelSyntax node) {
            return base.VisitCaseSwitchLabel(node);
        }

        public override SyntaxNode VisitCastExpression(Microsoft.CodeAnalysis.CSharp.Syntax.CastExpressionSyntax node) {
            return base.VisitCastExpression(node);
        }

        public override SyntaxNode VisitCatchClause(Microsoft.CodeAnalysis.CSharp.Syntax.CatchClauseSyntax node) {
            return base.VisitCatchClause(node);
        }

        public override SyntaxNode VisitCatchDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.CatchDeclarationSyntax node) {
            return base.VisitCatchDeclaration(node);
        }

        public override SyntaxNode VisitCatchFilterClause(Microsoft.CodeAnalysis.CSharp.Syntax.CatchFilterClauseSyntax node) {
            return base.VisitCatchFilterClause(node);
        }

        public override SyntaxNode VisitCheckedExpression(Microsoft.CodeAnalysis.CSharp.Syntax.CheckedExpressionSyntax node) {
            return base.VisitCheckedExpression(node);
        }

        public override SyntaxNode VisitCheckedStatement(Microsoft.CodeAnalysis.CSharp.Syntax.CheckedStatementSyntax node) {
            return base.VisitCheckedStatement(node);
        }

        public override SyntaxNode VisitClassDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.ClassDeclarationSyntax node) {
            return base.VisitClassDeclaration(node);
        }

        public override SyntaxNode VisitClassOrStructConstraint(Microsoft.CodeAnalysis.CSharp.Syntax.ClassOrStructConstraintSyntax node) {
            return base.VisitClassOrStructConstraint(node);
        }

        /// <summary>
        /// Usually the root handed to Visit; the base visits externs, usings, attribute lists and
        /// members in source order and then the end-of-file token.
        /// </summary>
        public override SyntaxNode VisitCompilationUnit(Microsoft.CodeAnalysis.CSharp.Syntax.CompilationUnitSyntax node) {
            return base.VisitCompilationUnit(node);
        }

        public override SyntaxNode VisitConditionalAccessExpression(Microsoft.CodeAnalysis.CSharp.Syntax.ConditionalAccessExpressionSyntax node) {
            return base.VisitConditionalAccessExpression(node);
        }

        public override SyntaxNode VisitConditionalExpression(Microsoft.CodeAnalysis.CSharp.Syntax.ConditionalExpressionSyntax node) {
            return base.VisitConditionalExpression(node);
        }

        public override SyntaxNode VisitConstructorConstraint(Microsoft.CodeAnalysis.CSharp.Syntax.ConstructorConstraintSyntax node) {
            return base.VisitConstructorConstraint(node);
        }

        public override SyntaxNode VisitConstructorDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.ConstructorDeclarationSyntax node) {
            return base.VisitConstructorDeclaration(node);
        }

        public override SyntaxNode VisitConstructorInitializer(Microsoft.CodeAnalysis.CSharp.Syntax.ConstructorInitializerSyntax node) {
            return base.VisitConstructorInitializer(node);
        }

        public override SyntaxNode VisitContinueStatement(Microsoft.CodeAnalysis.CSharp.Syntax.ContinueStatementSyntax node) {
            return base.VisitContinueStatement(node);
        }

        public override SyntaxNode VisitConversionOperatorDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.ConversionOperatorDeclarationSyntax node) {
            return base.VisitConversionOperatorDeclaration(node);
        }

        /// <summary>
        /// Cref nodes only occur inside documentation comment trivia, which this rewriter does not
        /// enter. The cref overrides are therefore reached only by a direct call to Visit.
        /// </summary>
        public override SyntaxNode VisitConversionOperatorMemberCref(Microsoft.CodeAnalysis.CSharp.Syntax.ConversionOperatorMemberCrefSyntax node) {
            return base.VisitConversionOperatorMemberCref(node);
        }

        public override SyntaxNode VisitCrefBracketedParameterList(Microsoft.CodeAnalysis.CSharp.Syntax.CrefBracketedParameterListSyntax node) {
            return base.VisitCrefBracketedParameterList(node);
        }

        public override SyntaxNode VisitCrefParameter(Microsoft.CodeAnalysis.CSharp.Syntax.CrefParameterSyntax node) {
            return base.VisitCrefParameter(node);
        }

        public override SyntaxNode VisitCrefParameterList(Microsoft.CodeAnalysis.CSharp.Syntax.CrefParameterListSyntax node) {
            return base.VisitCrefParameterList(node);
        }

        public override SyntaxNode VisitDefaultExpression(Microsoft.CodeAnalysis.CSharp.Syntax.DefaultExpressionSyntax node) {
            return base.VisitDefaultExpression(node);
        }

        public override SyntaxNode VisitDefaultSwitchLabel(Microsoft.CodeAnalysis.CSharp.Syntax.DefaultSwitchLabelSyntax node) {
            return base.VisitDefaultSwitchLabel(node);
        }

        public override SyntaxNode VisitDefineDirectiveTrivia(Microsoft.CodeAnalysis.CSharp.Syntax.DefineDirectiveTriviaSyntax node) {
            return base.VisitDefineDirectiveTrivia(node);
        }

        public override SyntaxNode VisitDelegateDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.DelegateDeclarationSyntax node) {
            return base.VisitDelegateDeclaration(node);
        }

        public override SyntaxNode VisitDestructorDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.DestructorDeclarationSyntax node) {
            return base.VisitDestructorDeclaration(node);
        }

        /// <summary>
        /// Not reached during a normal walk, because the constructor turned off visiting into
        /// structured trivia; the comment comes back as the original trivia.
        /// </summary>
        public override SyntaxNode VisitDocumentationCommentTrivia(Microsoft.CodeAnalysis.CSharp.Syntax.DocumentationCommentTriviaSyntax node) {
            return base.VisitDocumentationCommentTrivia(node);
        }

        public override SyntaxNode VisitDoStatement(Microsoft.CodeAnalysis.CSharp.Syntax.DoStatementSyntax node) {
            return base.VisitDoStatement(node);
        }

        public override SyntaxNode VisitElementAccessExpression(Microsoft.CodeAnalysis.CSharp.Syntax.ElementAccessExpressionSyntax node) {
            return base.VisitElementAccessExpression(node);
        }

        public override SyntaxNode VisitElementBindingExpression(Microsoft.CodeAnalysis.CSharp.Syntax.ElementBindingExpressionSyntax node) {
            return base.VisitElementBindingExpression(node);
        }

        /// <summary>
        /// In else ; the empty statement's parent is the else clause, not a block, so
        /// VisitEmptyStatement keeps it and the else keeps a body.
        /// </summary>
        public override SyntaxNode VisitElseClause(Microsoft.CodeAnalysis.CSharp.Syntax.ElseClauseSyntax node) {
            return base.VisitElseClause(node);
        }

        /// <summary>
        /// Removes empty statements only where a list can lose an element, and keeps those that are
        /// the required body of another statement.
        /// </summary>
        public override SyntaxNode VisitEmptyStatement(Microsoft.CodeAnalysis.CSharp.Syntax.EmptyStatementSyntax node) {
            // The parent test decides the case. Inside a block or a switch section, the statement
            // is one element of a statement list. Under if, while, else, a label or a global
            // statement, it fills a single required slot, and removing it would leave invalid
            // syntax.
            if (!(node.Parent is Microsoft.CodeAnalysis.CSharp.Syntax.BlockSyntax) && !(node.Parent is Microsoft.CodeAnalysis.CSharp.Syntax.SwitchSectionSyntax))
                return base.VisitEmptyStatement(node);
            // Returning null asks the base list visitor to skip this element. The semicolon's
            // leading and trailing trivia, such as a comment on the same line, are removed along
            // with it.
            return null;
        }

        public override SyntaxNode VisitEqualsValueClause(Microsoft.CodeAnalysis.CSharp.Syntax.EqualsValueClauseSyntax node) {
            return base.VisitEqualsValueClause(node);
        }

        public override SyntaxNode VisitEventDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.EventDeclarationSyntax node) {
            return base.VisitEventDeclaration(node);
        }

        public override SyntaxNode VisitExplicitInterfaceSpecifier(Microsoft.CodeAnalysis.CSharp.Syntax.ExplicitInterfaceSpecifierSyntax node) {
            return base.VisitExplicitInterfaceSpecifier(node);
        }

        public override SyntaxNode VisitExpressionStatement(Microsoft.CodeAnalysis.CSharp.Syntax.ExpressionStatementSyntax node) {
            return base.VisitExpressionStatement(node);
        }

        public override SyntaxNode VisitFieldDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.FieldDeclarationSyntax node) {
            return base.VisitFieldDeclaration(node);
        }

        public override SyntaxNode VisitFixedStatement(Microsoft.CodeAnalysis.CSharp.Syntax.FixedStatementSyntax node) {
            return base.VisitFixedStatement(node);
        }

        public override SyntaxNode VisitForEachStatement(Microsoft.CodeAnalysis.CSharp.Syntax.ForEachStatementSyntax node) {
            return base.VisitForEachStatement(node);
        }

        public override SyntaxNode VisitForStatement(Microsoft.CodeAnalysis.CSharp.Syntax.ForStatementSyntax node) {
            return base.VisitForStatement(node);
        }

        public override SyntaxNode VisitFromClause(Microsoft.CodeAnalysis.CSharp.Syntax.FromClauseSyntax node) {
            return base.VisitFromClause(node);
        }

        /// <summary>
        /// For List&lt;Foo&gt; the base visits the identifier token and then the type argument
        /// list, so Foo is reached again through VisitIdentifierName.
        /// </summary>
        public override SyntaxNode VisitGenericName(Microsoft.CodeAnalysis.CSharp.Syntax.GenericNameSyntax node) {
            return base.VisitGenericName(node);
        }

        /// <summary>
        /// A top-level ; in a script or top-level program has a global statement as its parent, so
        /// it is kept rather than removed.
        /// </summary>
        public override SyntaxNode VisitGlobalStatement(Microsoft.CodeAnalysis.CSharp.Syntax.GlobalStatementSyntax node) {
            return base.VisitGlobalStatement(node);
        }

        public override SyntaxNode VisitGroupClause(Microsoft.CodeAnalysis.CSharp.Syntax.GroupClauseSyntax node) {
            return base.VisitGroupClause(node);
        }

        /// <summary>
        /// The base visits only the identifier token and its trivia, so the text of the name is
        /// left exactly as written.
        /// </summary>
        public override SyntaxNode VisitIdentifierName(Microsoft.CodeAnalysis.CSharp.Syntax.IdentifierNameSyntax node) {
            return base.VisitIdentifierName(node);
        }

        /// <summary>
        /// In if (x) ; the empty statement's parent is the if statement, so it survives; a removal
        /// here would leave the if with no body.
        /// </summary>
        public override SyntaxNode VisitIfStatement(Microsoft.CodeAnalysis.CSharp.Syntax.IfStatementSyntax node) {
            return base.VisitIfStatement(node);
        }

        public override SyntaxNode VisitImplicitArrayCreationExpression(Microsoft.CodeAnalysis.CSharp.Syntax.ImplicitArrayCreationExpressionSyntax node) {
            return base.VisitImplicitArrayCreationExpression(node);
        }

        public override SyntaxNode VisitImplicitElementAccess(Microsoft.CodeAnalysis.CSharp.Syntax.ImplicitElementAccessSyntax node) {
            return base.VisitImplicitElementAccess(node);
        }

        public override SyntaxNode VisitIncompleteMember(Microsoft.CodeAnalysis.CSharp.Syntax.IncompleteMemberSyntax node) {
            return base.VisitIncompleteMember(node);
        }

        public override SyntaxNode VisitIndexerDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.IndexerDeclarationSyntax node) {
            return base.VisitIndexerDeclaration(node);
        }

        public override SyntaxNode VisitIndexerMemberCref(Microsoft.CodeAnalysis.CSharp.Syntax.IndexerMemberCrefSyntax node) {
            return base.VisitIndexerMemberCref(node);
        }

        public override SyntaxNode VisitInterfaceDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.InterfaceDeclarationSyntax node) {
            return base.VisitInterfaceDeclaration(node);
        }

        public override SyntaxNode VisitInitializerExpression(Microsoft.CodeAnalysis.CSharp.Syntax.InitializerExpressionSyntax node) {
            return base.VisitInitializerExpression(node);
        }

        public override SyntaxNode VisitInterpolatedStringExpression(Microsoft.CodeAnalysis.CSharp.Syntax.InterpolatedStringExpressionSyntax node) {
            return base.VisitInterpolatedStringExpression(node);
        }

        public override SyntaxNode VisitInterpolatedStringText(Microsoft.CodeAnalysis.CSharp.Syntax.InterpolatedStringTextSyntax node) {
            return base.VisitInterpolatedStringText(node);
        }

        public override SyntaxNode VisitInterpolation(Microsoft.CodeAnalysis.CSharp.Syntax.InterpolationSyntax node) {
            return base.VisitInterpolation(node);
        }

        public override SyntaxNode VisitInterpolationAlignmentClause(Microsoft.CodeAnalysis.CSharp.Syntax.InterpolationAlignmentClauseSyntax node) {
            return base.VisitInterpolationAlignmentClause(node);
        }

        public override SyntaxNode VisitInterpolationFormatClause(Microsoft.CodeAnalysis.CSharp.Syntax.InterpolationFormatClauseSyntax node) {
            return base.VisitInterpolationFormatClause(node);
        }

        public override SyntaxNode VisitInvocationExpression(Microsoft.CodeAnalysis.CSharp.Syntax.InvocationExpressionSyntax node) {
            return base.VisitInvocationExpression(node);
        }

        public override SyntaxNode VisitJoinClause(Microsoft.CodeAnalysis.CSharp.Syntax.JoinClauseSyntax node) {
            return base.VisitJoinClause(node);
        }

        public override SyntaxNode VisitJoinIntoClause(Microsoft.CodeAnalysis.CSharp.Syntax.JoinIntoClauseSyntax node) {
            return base.VisitJoinIntoClause(node);
        }

        /// <summary>
        /// In done: ; the empty statement is the label's required statement, and the parent test
        /// keeps it.
        /// </summary>
        public override SyntaxNode VisitLabeledStatement(Microsoft.CodeAnalysis.CSharp.Syntax.LabeledStatementSyntax node) {
            return base.VisitLabeledStatement(node);
        }

        public override SyntaxNode VisitLetClause(Microsoft.CodeAnalysis.CSharp.Syntax.LetClauseSyntax node) {
            return base.VisitLetClause(node);
        }

        /// <summary>
        /// The base visits each token in turn and builds a new list only when a token changed, so
        /// modifier and keyword lists pass through as they are.
        /// </summary>
        public override SyntaxTokenList VisitList(SyntaxTokenList list) {
            return base.VisitList(list);
        }

        /// <summary>
        /// Handles one trivia element of a trivia list. With structured trivia turned off, the base
        /// returns non-structured trivia as is.
        /// </summary>
        public override SyntaxTrivia VisitListElement(SyntaxTrivia element) {
            return base.VisitListElement(element);
        }

        public override SyntaxNode VisitLiteralExpression(Microsoft.CodeAnalysis.CSharp.Syntax.LiteralExpressionSyntax node) {
            return base.VisitLiteralExpression(node);
        }

        /// <summary>
        /// Declared local types are reached from here. The base visits modifiers and then the
        /// variable declaration, whose type node comes before the declarators and their
        /// initializers.
        /// </summary>
        public override SyntaxNode VisitLocalDeclarationStatement(Microsoft.CodeAnalysis.CSharp.Syntax.LocalDeclarationStatementSyntax node) {
            return base.VisitLocalDeclarationStatement(node);
        }

        public override SyntaxNode VisitMakeRefExpression(Microsoft.CodeAnalysis.CSharp.Syntax.MakeRefExpressionSyntax node) {
            return base.VisitMakeRefExpression(node);
        }

        public override SyntaxNode VisitMemberAccessExpression(Microsoft.CodeAnalysis.CSharp.Syntax.MemberAccessExpressionSyntax node) {
            return base.VisitMemberAccessExpression(node);
        }

        public override SyntaxNode VisitMemberBindingExpression(Microsoft.CodeAnalysis.CSharp.Syntax.MemberBindingExpressionSyntax node) {
            return base.VisitMemberBindingExpression(node);
        }

        public override SyntaxNode VisitMethodDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.MethodDeclarationSyntax node) {
            return base.VisitMethodDeclaration(node);
        }

        public override SyntaxNode VisitNameColon(Microsoft.CodeAnalysis.CSharp.Syntax.NameColonSyntax node) {
            return base.VisitNameColon(node);
        }

        public override SyntaxNode VisitNameEquals(Microsoft.CodeAnalysis.CSharp.Syntax.NameEqualsSyntax node) {
            return base.VisitNameEquals(node);
        }

        public override SyntaxNode VisitNameMemberCref(Microsoft.CodeAnalysis.CSharp.Syntax.NameMemberCrefSyntax node) {
            return base.VisitNameMemberCref(node);
        }

        /// <summary>
        /// The base visits the namespace name, externs, usings and members in order. Nested type
        /// and member declarations are rewritten before this node is rebuilt.
        /// </summary>
        public override SyntaxNode VisitNamespaceDeclaration(Microsoft.CodeAnalysis.CSharp.Syntax.NamespaceDeclarationSyntax node) {
            return base.VisitNamespaceDeclaration(node);
        }
    }
}
