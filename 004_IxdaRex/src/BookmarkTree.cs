/*
 * Defines an attribute that carries an optional description, fixed by its constructor when
 * applied.
 */
using LocalizationResources;

// ReSharper disable InconsistentNaming
namespace IxdaRex {
  internal class BookmarkTree : System.Attribute {
    public BookmarkTree() { }
    public BookmarkTree( string colorInstance ) { Description = colorInstance; }

    /// <summary>
    /// Stays null when the parameterless constructor is used.
    /// </summary>
    public string Description {
      get;
      private set;
    }
  }
}
