/*
 * Supplies the brushes used to color C# code. The light scheme mixes stock WPF brushes with custom
 * ARGB brushes.
 */
using System.Windows.Media;

namespace Calrerix.Studio.Core.CodeEditor
{
  public static class ColoringSchemes
  {
    /// <summary>
    /// Wraps a color given by ARGB components in a new brush. Passing 255 as alpha makes the brush
    /// fully opaque.
    /// </summary>
    private static SolidColorBrush CreateColor(byte a, byte r, byte g, byte b)
    {
      return new SolidColorBrush(Color.FromArgb(a, r, g, b));
    }

    /// <summary>
    /// Each token category maps to one shared static brush. Default and Operator use the same stock
    /// black brush.
    /// </summary>
    public static class Light
    {
      public static readonly Brush Default = Brushes.Black;
      public static readonly Brush Keyword = Brushes.Blue;
      public static readonly Brush String = Brushes.Brown;
      public static readonly Brush Number = CreateColor(255, 16, 16, 16);
      public static readonly Brush Type = Brushes.DarkCyan;
      public static readonly Brush Operator = Brushes.Black;
      public static readonly Brush Method = CreateColor(255, 116, 83, 31);
      public static readonly Brush Parameter = CreateColor(255, 112, 55, 149);
      public static readonly Brush Enum = CreateColor(255, 0, 122, 122);
    }
  }


}
