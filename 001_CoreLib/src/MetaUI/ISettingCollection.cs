/*
 * Contract for a settings collection that has an element name, can be cleared, inserts untyped
 * items and creates new elements.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace MetaUI;

public interface ISettingCollection
{
    string ElementName { get; }
    void Clear();
    void Insert(object item);
    object CreateElement();
    IEnumerator GetEnumerator();
}
