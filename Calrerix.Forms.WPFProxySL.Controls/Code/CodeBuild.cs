/*
 * Declares string constants for internal error codes, grouped in a nested static class so callers
 * refer to them by name.
 */
namespace Calrerix.Forms.Silverlight.Controls.Code
{
  using System.CodeDom;
  using Microsoft.CodeAnalysis;
  using Microsoft.CodeAnalysis.CSharp;
  using Microsoft.CodeAnalysis.CSharp.Syntax;

  internal static class CodeBuild
  {
    /// <summary>
    /// Internal errors storage class
    /// </summary>
    public static class Errors
    {
      public const string NDC001 = "NDC001";
    }
  }
}
