/*
 * Maps a runtime Type to the COM interface entries that a managed object of that type exposes
 * through ComWrappers, where each entry pairs an interface identifier with the function table
 * served for it. LookupVtableEntries turns the type into its ToString text and compares it with a
 * fixed list of type names. On a match it first reads a static Initialized member on a set of
 * helper types, purely for the side effect of that read, and then builds a new array of
 * ComInterfaceEntry values from the IID and AbiToProjectionVftablePtr members of ABI method
 * classes. Types with the same interface set share one case block, and any name that is not listed
 * yields null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WinRT.ElreRioGenericHelpers
{
    internal static partial class GlobalVtableLookup
    {
        /// <summary>
        /// Finds the COM interface entries for one managed type. The result is either null or a
        /// newly allocated array, because every return builds its array with new, so a caller may
        /// keep or change the array without affecting later calls. Nothing is cached: a repeated
        /// call for the same type redoes the string conversion, the switch and the reads. Worked
        /// example: typeof(List&lt;Border&gt;) produces the text of the first label, performs 17
        /// Initialized reads and returns 19 entries.
        /// </summary>
        private static ComWrappers.ComInterfaceEntry[] LookupVtableEntries(Type type)
        {
            // Type.ToString yields the full type name as text. A generic type shows its arity
            // after a backtick and its arguments in square brackets, as in List`1[System.String].
            // An array name ends in [], and the labels below join an outer type to a nested type
            // with +. If type is null, this call throws NullReferenceException before any label is
            // compared. Renaming a listed type or moving it to another namespace changes this
            // text, so that type then falls through to null.
            var name = type.ToString();
            // The comparison is on the whole string and is exact and case-sensitive. There is no
            // partial or pattern match, so List`1[System.String] and List`1[System.Object] are
            // unrelated keys, each needing its own label. Labels stacked above one block all share
            // that block. Every block ends in a return, so control never passes from one block to
            // the next. A name that matches no label leaves the switch and reaches the final
            // return.
            switch(name)
            {
                // List<Border> and ReadOnlyCollection<Border> share this block because both expose
                // the same generic list interfaces. IReadOnlyList<T> and IEnumerable<T> are
                // covariant, so a list of Border can also be seen as a read-only list or a
                // sequence of each base class and interface of Border. The entries below offer one
                // view for each such type. IList<T> is not covariant, so its generic entry exists
                // only for Border itself.
                case "System.Collections.Generic.List`1[Microsoft.UI.Xaml.Controls.Border]":
                // Any ReadOnlyCollection over Border lands here, whatever list it wraps. Only the
                // runtime type name is compared, and that name does not include the wrapped list's
                // type.
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[Microsoft.UI.Xaml.Controls.Border]":
                {
                    // Each of these lines reads a static Initialized member and throws the value
                    // away with the _ discard, so the read exists only for its side effect.
                    // Reading a static member makes the runtime first run the owning type's static
                    // initialization, if the type has any and it has not already run. On the first
                    // lookup of List<Border>, every helper named here is therefore set up. Later
                    // lookups find those types already initialized.
                    _ = IList_Microsoft_UI_Xaml_Controls_Border.Initialized;
                    // The read-only list helpers come next and follow the same order as the
                    // read-only list entries in the array. They run from Border through the three
                    // composition interfaces and the class chain FrameworkElement, UIElement and
                    // DependencyObject, and end at object.
                    _ = IReadOnlyList_Microsoft_UI_Xaml_Controls_Border.Initialized;
                    // The three composition interfaces IAnimationObject, IVisualElement and
                    // IVisualElement2 come before the class chain, both here and in the array.
                    // They are implemented by Border and by every other XAML element in this
                    // switch.
                    _ = IReadOnlyList_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    // The object view is the widest one. By covariance an IReadOnlyList<Border> is
                    // also an IReadOnlyList<object>, so a caller that only knows the object form
                    // can still use the list.
                    _ = IReadOnlyList_object.Initialized;
                    // The sequence helpers mirror the read-only list helpers one for one, from
                    // Border down to object. They match the eight IEnumerableMethods entries in
                    // the array.
                    _ = IEnumerable_Microsoft_UI_Xaml_Controls_Border.Initialized;
                    _ = IEnumerable_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IEnumerable_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IEnumerable_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    _ = IEnumerable_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                    _ = IEnumerable_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IEnumerable_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IEnumerable_object.Initialized;
                    // The array holds 19 entries: IList<Border>, eight read-only list views, eight
                    // sequence views, and the non-generic IList and IEnumerable entries at the
                    // end. Each entry's IID is the identifier a COM caller asks for, and
                    // AbiToProjectionVftablePtr is the table it receives. The two non-generic
                    // entries have no Initialized read above, while each of the generic ones does.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.Controls.Border>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.Controls.Border>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Controls.Border>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Controls.Border>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Controls.Border>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Controls.Border>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // ToAbiEnumeratorAdapter is matched by its closed generic name. IEnumerator<T> is
                // covariant, so an enumerator over ContentControl also enumerates as each type
                // above ContentControl. Those types are the three composition interfaces, Control,
                // FrameworkElement, UIElement, DependencyObject and object. IEnumerator<T> extends
                // IDisposable, which is why every enumerator-adapter block in this switch ends
                // with an IDisposable entry.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.Controls.ContentControl]":
                {
                    // Nine helper reads come first, one for each enumerator view, in the same
                    // order as the array's entries. The closing IDisposable entry has no read,
                    // because its methods class is not generic.
                    _ = IEnumerator_Microsoft_UI_Xaml_Controls_ContentControl.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    // Control appears in this view list because ContentControl derives from
                    // Control. The Control adapter block further down lists the same chain from
                    // Control onward.
                    _ = IEnumerator_Microsoft_UI_Xaml_Controls_Control.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IEnumerator_object.Initialized;
                    // This array has ten entries: nine IEnumerator views and IDisposable. Worked
                    // lookup: a request for IEnumerator<FrameworkElement> finds the sixth entry.
                    // The views run ContentControl, IAnimationObject, IVisualElement,
                    // IVisualElement2, Control, then FrameworkElement.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.ContentControl>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.ContentControl>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Control>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Control>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // An enumerator over INotifyPropertyChanged gets only two entries: its exact
                // element view and IDisposable. The array lists no object view, so a request for
                // the identifier of IEnumerator<object> finds no entry in this array.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.ComponentModel.INotifyPropertyChanged]":
                {
                    // This block has a single helper read for its single generic entry.
                    _ = IEnumerator_System_ComponentModel_INotifyPropertyChanged.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // The Control adapter has the same views as the ContentControl adapter, minus
                // ContentControl itself, because ContentControl derives from Control and not the
                // other way round. That gives 8 reads and 9 entries. It needs a separate block
                // because its entry list differs, and sharing a block would give one of the two
                // types a wrong set.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.Controls.Control]":
                {
                    // The Control helper is read first, matching the first entry. The composition
                    // interfaces follow, then the class chain down to object.
                    _ = IEnumerator_Microsoft_UI_Xaml_Controls_Control.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IEnumerator_object.Initialized;
                    // The entry order starts with Control, then the three composition interfaces,
                    // then FrameworkElement, UIElement, DependencyObject and object, and closes
                    // with IDisposable.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Control>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Control>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // ReadOnlyCollection<string> and List<string> share this block. Besides the string
                // views there are list and sequence views typed by IEnumerable<char>,
                // IEnumerable<object>, the non-generic IEnumerable and object.
                // ObservableCollection<string> and string[] have their own blocks further down,
                // because one adds entries and the other reorders them.
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[System.String]":
                case "System.Collections.Generic.List`1[System.String]":
                {
                    // There are twelve helper reads: IList and IReadOnlyList of string first, then
                    // the remaining element views. Where an element type such as IEnumerable<char>
                    // is itself generic, its own helper is read just before the read-only list
                    // helper that uses it as its element type.
                    _ = IList_string.Initialized;
                    _ = IReadOnlyList_string.Initialized;
                    // IEnumerable_char is read even though the array holds no IEnumerable<char>
                    // entry of its own. In this block IEnumerable<char> appears only as the
                    // element type of two views.
                    _ = IEnumerable_char.Initialized;
                    _ = IReadOnlyList_System_Collections_Generic_IEnumerable_char_.Initialized;
                    // IEnumerable_object follows the same pattern: its helper is read just before
                    // the read-only list helper whose element type is IEnumerable<object>.
                    _ = IEnumerable_object.Initialized;
                    _ = IReadOnlyList_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IReadOnlyList_System_Collections_IEnumerable.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    // From here the reads switch to the sequence helpers: string, then
                    // IEnumerable<char>, IEnumerable<object> and IEnumerable as element types. The
                    // object sequence helper was already read above.
                    _ = IEnumerable_string.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IEnumerable_char_.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IEnumerable_System_Collections_IEnumerable.Initialized;
                    // This array has 13 entries: IList<string>, five IReadOnlyList views (string,
                    // IEnumerable<char>, IEnumerable<object>, IEnumerable and object), the same
                    // five as IEnumerable views, then the non-generic IList and IEnumerable.
                    // Worked lookup: a request for the identifier of IReadOnlyListMethods<object>
                    // finds the sixth entry.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // The ConstantSplittableMap from string to Guid gets read-only map entries only:
                // IReadOnlyDictionary, the sequence of key-value pairs, the object sequence and
                // the non-generic sequence. Unlike the Dictionary<string,Guid> block further down,
                // there is no IDictionary entry, so a request for the writable map interface finds
                // nothing in this array.
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.String,System.Guid]":
                {
                    // Four reads precede four entries, but they do not pair one for one. The
                    // KeyValuePair helper is read although this array has no pair entry, and the
                    // non-generic IEnumerable entry has no read.
                    _ = IReadOnlyDictionary_string_System_Guid.Initialized;
                    // The same pair helper is also read by the pair block and by the enumerator
                    // block for string-to-Guid pairs. Whichever of these lookups runs first
                    // triggers that helper's static initialization, and later reads find it done.
                    _ = KeyValuePair_string_System_Guid.Initialized;
                    _ = IEnumerable_System_Collections_Generic_KeyValuePair_string__global__System_Guid_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Guid>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Guid>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Guid>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Guid>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This is the largest shared block, with 62 labels. Each label is a List,
                // ReadOnlyCollection or Collection over one of the application's own types,
                // FileInfo, key-value pairs of string and JsonNode, or named value pairs. All of
                // them get only object-typed views, so COM sees each one as a list of plain
                // objects and no entry is typed by the element. Adding a label here gives a new
                // such collection the same four entries.
                case "System.Collections.Generic.List`1[SelvoNor.Models.MediaFormat]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Views.UserKeywordDisplay]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.EntitlementRecordState]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.WindowsMembershipGrant]":
                case "System.Collections.Generic.List`1[SelvoNor.Views.FeatureSearchDialog+Entry]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.PririliaLinkDeviceDirectoryEntry]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Views.MessageVm]":
                // FileInfo comes from System.IO, not from the application. It sits in this group
                // because none of the four entries below depends on the element type.
                case "System.Collections.Generic.List`1[System.IO.FileInfo]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Views.AndroidPhoneSourceDialog+UsbDeviceChoice]":
                case "System.Collections.Generic.List`1[(System.DateTime TimestampUtc, System.Int32 EventIndex)`2[System.DateTime,System.Int32]]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.PririliaLinkCommittedIngressSource]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Services.UserDataConflict]":
                case "System.Collections.Generic.List`1[SelvoNor.Models.CaptureDevice]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.CompanionDetection]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.CaptureDeviceIdentity]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.PersistedEntitlement]":
                case "System.Collections.Generic.List`1[SelvoNor.Views.AndroidPhoneSourceDialog+UsbDeviceChoice]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Collections.Generic.KeyValuePair`2[System.String,System.Text.Json.Nodes.JsonNode]]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.DowngradeReason]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.CompanionDetection]":
                // Collection<T> labels such as this one also land here. Only the runtime type name
                // is compared, so Collection, List and ReadOnlyCollection over the same element
                // each need their own label, as the pairs in this group show.
                case "System.Collections.ObjectModel.Collection`1[SelvoNor.Views.TicketRowVm]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Studio.PririliaLinkStudioDirectorySession]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Services.MyTicketsClient+AttachmentUpload]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.CapabilityReconciledState]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.PririliaLinkCommittedIngressSource]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Models.CaptureDevice]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.AdbDeviceInfo]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.ClaimRestriction]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.PririliaLinkDeviceDirectoryEntry]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[System.IO.FileInfo]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.DowngradeEvent]":
                case "System.Collections.Generic.List`1[SelvoNor.Studio.StudioAudioChannelIdentity]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Helpers.AndroidPhonePairingEndpoint]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[(System.DateTime TimestampUtc, System.Int32 EventIndex)`2[System.DateTime,System.Int32]]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Models.MediaFormat]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.AudioEndpointCandidate]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.CapabilityReconciledState]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.PersistedEntitlement]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Studio.StudioAudioChannelIdentity]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.WindowsPublishedMembershipFeature]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.DowngradeReason]":
                case "System.Collections.Generic.List`1[(System.String Id, System.Boolean IsBuiltInCamera)`2[System.String,System.Boolean]]":
                case "System.Collections.Generic.List`1[SelvoNor.Services.MyTicketsClient+AttachmentUpload]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.PririliaLinkPacket]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.AudioEndpointCandidate]":
                case "System.Collections.Generic.List`1[SelvoNor.Helpers.AndroidPhonePairingEndpoint]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.WindowsPublishedMembershipFeature]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.ClaimRestriction]":
                case "System.Collections.Generic.List`1[SelvoNor.Lut.StudioPreset]":
                case "System.Collections.ObjectModel.Collection`1[SelvoNor.Views.UserKeywordDisplay]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.PririliaLinkPacket]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[(System.Int32 Number, System.String Name)`2[System.Int32,System.String]]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Views.FeatureSearchDialog+Entry]":
                case "System.Collections.Generic.List`1[(System.Int32 Number, System.String Name)`2[System.Int32,System.String]]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[(System.String Id, System.Boolean IsBuiltInCamera)`2[System.String,System.Boolean]]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.AdbDeviceInfo]":
                case "System.Collections.Generic.List`1[SelvoNor.Studio.PririliaLinkStudioDirectorySession]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Lut.StudioPreset]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.CaptureDeviceIdentity]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Views.TicketRowVm]":
                case "System.Collections.Generic.List`1[SelvoNor.CoreLogic.DowngradeEvent]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.CoreLogic.EntitlementRecordState]":
                {
                    // Only the two object helpers are read, because the returned entries use
                    // object as their only element type.
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_object.Initialized;
                    // The four entries come in this order: read-only list of object, sequence of
                    // object, non-generic IList, non-generic IEnumerable. The array block that
                    // follows offers the same four interfaces with IList moved to the front, which
                    // is why it is a separate block.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // These are arrays of the application's types and of a few library types such as
                // IPEndPoint and Func. Type.ToString spells an array as the element name followed
                // by []. Like the block above, they get only object views, but here the
                // non-generic IList is the first entry in the array.
                case "SelvoNor.CoreLogic.UserDataMutation[]":
                case "SelvoNor.CoreLogic.PririliaLinkDeviceDirectorySavedDevice[]":
                case "SelvoNor.CoreLogic.PersistedEntitlement[]":
                case "SelvoNor.CoreLogic.DowngradeReason[]":
                case "SelvoNor.Lut.OnlineLutAsset[]":
                case "SelvoNor.CoreLogic.PririliaLinkDeviceDirectorySession[]":
                case "System.Func[]":
                case "SelvoNor.Controls.UsbDeviceCardPresentation[]":
                case "SelvoNor.Services.UserDataConflict[]":
                case "SelvoNor.CoreLogic.CaptureDeviceIdentity[]":
                case "SelvoNor.CoreLogic.CapabilityReconciledState[]":
                case "SelvoNor.Models.CaptureDevice[]":
                case "SelvoNor.CoreLogic.GuideSegment[]":
                case "SelvoNor.CoreLogic.CompanionDetection[]":
                case "SelvoNor.Lut.LutBuiltinLook[]":
                case "SelvoNor.CoreLogic.UserDataActivity[]":
                case "SelvoNor.Services.PhoneAIControlAuditEntry[]":
                case "SelvoNor.Studio.StudioBeautySourceSchedule[]":
                case "SelvoNor.Entitlement.ProPlanOption[]":
                // IPEndPoint arrays are grouped with the application types. The entries never name
                // the element type, so any array added to this block gets the same four
                // interfaces.
                case "System.Net.IPEndPoint[]":
                case "SelvoNor.ViewModels.MainViewModel.BeautyPresetOption[]":
                case "SelvoNor.Studio.StudioNamedScene[]":
                case "(System.String, System.String)[]":
                case "SelvoNor.CoreLogic.PririliaLinkDeviceDirectoryBeacon[]":
                case "(System.Int32 Slot, System.String Key)[]":
                case "SelvoNor.Services.DesktopDisplayChoice[]":
                case "SelvoNor.CoreLogic.DowngradeEvent[]":
                case "SelvoNor.Views.PhoneAIControlDialog.DeviceChoice[]":
                case "SelvoNor.Studio.StudioAudioChannelIdentity[]":
                case "SelvoNor.CoreLogic.ClaimRestriction[]":
                case "SelvoNor.Studio.StudioSceneAudio[]":
                case "SelvoNor.CoreLogic.WindowsMembershipGrant[]":
                case "SelvoNor.CoreLogic.EntitlementRecordState[]":
                case "SelvoNor.Studio.StudioWindow.BeautyChoice[]":
                case "SelvoNor.CoreLogic.WindowsMembershipSourceDetail[]":
                case "SelvoNor.Views.AndroidPhoneSourceDialog.RecentEndpoint[]":
                case "SelvoNor.Services.PririliaLinkDiscoveredDevice[]":
                case "SelvoNor.Studio.StudioWindow.MicrophoneChoice[]":
                {
                    // These are the same two object helpers as in the list block above. The
                    // non-generic IList and IEnumerable entries need no read.
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_object.Initialized;
                    // The order here is IList, IReadOnlyList<object>, IEnumerable<object>,
                    // IEnumerable. That is the same set as the list block above with the first
                    // entry moved.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // ComboBoxItem has the longest chain of the enumerator adapters in this switch. It
                // includes ComboBoxItem, SelectorItem, ContentControl, Control, FrameworkElement,
                // UIElement and DependencyObject, plus the three composition interfaces and
                // object. That gives 11 reads and 12 entries, the extra entry being IDisposable.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.Controls.ComboBoxItem]":
                {
                    // The element's own helper is read first, then the composition interfaces,
                    // then the class chain from SelectorItem down to object. This is the same
                    // order the entries use.
                    _ = IEnumerator_Microsoft_UI_Xaml_Controls_ComboBoxItem.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    // SelectorItem is read right after the composition interfaces, in the same
                    // position its entry takes in the array.
                    _ = IEnumerator_Microsoft_UI_Xaml_Controls_Primitives_SelectorItem.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_Controls_ContentControl.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_Controls_Control.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IEnumerator_object.Initialized;
                    // Worked lookup: on this adapter, a request for the identifier of
                    // IEnumerator<Control> finds the seventh entry. The views run ComboBoxItem,
                    // IAnimationObject, IVisualElement, IVisualElement2, SelectorItem,
                    // ContentControl, then Control.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Primitives.SelectorItem>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Primitives.SelectorItem>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.ContentControl>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.ContentControl>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Control>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Control>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This block covers 21 map-like types: Dictionary, ReadOnlyDictionary,
                // FrozenDictionary and ConstantSplittableMap with string or command-id keys and
                // application or JSON values, plus JsonObject. None of them gets a map interface
                // entry. They are exposed only as sequences of object and as the non-generic
                // IEnumerable, so through these entries a COM caller can enumerate them but has no
                // key lookup interface.
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.String,SelvoNor.CoreLogic.WindowsMembershipTier]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.String,System.Text.Json.JsonElement]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.String,System.Text.Json.Nodes.JsonNode]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.String,SelvoNor.CoreLogic.UserDataItem]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[SelvoNor.CoreLogic.AppCommandId,SelvoNor.CoreLogic.CommandDescriptor]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.String,SelvoNor.Entitlement.CapabilityDef]":
                // JsonObject is matched alongside the dictionaries. The two entries below carry no
                // key or value type, so they apply to it unchanged.
                case "System.Text.Json.Nodes.JsonObject":
                // In this label the value type appears as System.Byte[] inside the square
                // brackets, which is how Type.ToString writes an array type argument.
                case "System.Collections.Generic.Dictionary`2[System.String,System.Byte[]]":
                case "System.Collections.Frozen.FrozenDictionary`2[System.String,System.Text.Json.JsonElement]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.String,System.Byte[]]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[SelvoNor.CoreLogic.AppCommandId,SelvoNor.CoreLogic.CommandDescriptor]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.String,SelvoNor.CoreLogic.UserDataItem]":
                case "System.Collections.Generic.Dictionary`2[System.String,SelvoNor.CoreLogic.WindowsMembershipTier]":
                case "System.Collections.Generic.Dictionary`2[System.String,SelvoNor.Entitlement.CapabilityDef]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.String,SelvoNor.Entitlement.CapabilityDef]":
                case "System.Collections.Generic.Dictionary`2[System.String,SelvoNor.CoreLogic.UserDataItem]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.String,System.Text.Json.Nodes.JsonNode]":
                case "System.Collections.Generic.Dictionary`2[SelvoNor.CoreLogic.AppCommandId,SelvoNor.CoreLogic.CommandDescriptor]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.String,System.Byte[]]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.String,SelvoNor.CoreLogic.WindowsMembershipTier]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.String,System.Text.Json.JsonElement]":
                {
                    // There is one helper read for the one generic entry. The non-generic
                    // IEnumerable entry needs none.
                    _ = IEnumerable_object.Initialized;
                    // With two entries, this is the smallest collection result in the switch, a
                    // size it shares with the specialized read-only list block.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // HashSet<string> and FrozenSet<string> are not indexed lists, so they get no list
                // entries, only sequence views. The element types are string, IEnumerable<char>,
                // IEnumerable<object>, the non-generic IEnumerable and object. The non-generic
                // IEnumerable entry itself comes last.
                case "System.Collections.Generic.HashSet`1[System.String]":
                case "System.Collections.Frozen.FrozenSet`1[System.String]":
                {
                    // Six reads precede six entries. IEnumerable_char is read although the only
                    // char-related entry is the sequence whose element type is IEnumerable<char>.
                    _ = IEnumerable_string.Initialized;
                    _ = IEnumerable_char.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IEnumerable_char_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IEnumerable_System_Collections_IEnumerable.Initialized;
                    // The entry order matches the sequence part of the List<string> block exactly,
                    // without any list entries before it.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // A boxed KeyValuePair<string,Guid> gets one entry, the pair interface itself. It
                // is not a collection, so no list or sequence entry applies.
                case "System.Collections.Generic.KeyValuePair`2[System.String,System.Guid]":
                {
                    // This is the same helper read by the string-to-Guid map blocks and by the
                    // string-to-Guid pair enumerator. Its static initialization runs on the first
                    // of these reads.
                    _ = KeyValuePair_string_System_Guid.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, global::System.Guid>.IID, Vtable = global::ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, global::System.Guid>.AbiToProjectionVftablePtr }
                    };
                }
                // Dictionary<string,string> and its ReadOnlyDictionary wrapper share this block.
                // ReadOnlyDictionary implements IDictionary<TKey,TValue> as well, so both get five
                // entries: writable map, read-only map, sequence of pairs, sequence of object and
                // non-generic sequence. The block has five reads.
                case "System.Collections.Generic.Dictionary`2[System.String,System.String]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.String,System.String]":
                {
                    // The reads go writable map, read-only map, pair type, pair sequence, object
                    // sequence. The pair type helper has no entry of its own here.
                    _ = IDictionary_string_string.Initialized;
                    _ = IReadOnlyDictionary_string_string.Initialized;
                    _ = KeyValuePair_string_string.Initialized;
                    _ = IEnumerable_System_Collections_Generic_KeyValuePair_string__string_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.String>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.String>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // ReadOnlyList and SingleItemReadOnlyList from System.Collections.Specialized get
                // only the non-generic IList and IEnumerable entries. This block performs no
                // Initialized reads, which is consistent with the rest of the switch, where
                // non-generic entries never have one.
                case "System.Collections.Specialized.ReadOnlyList":
                case "System.Collections.Specialized.SingleItemReadOnlyList":
                {
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // ObservableCollection<string> carries the 13 entries of the List<string> block
                // plus INotifyCollectionChanged and INotifyPropertyChanged, which
                // ObservableCollection implements, for 15 in total. It cannot share the
                // List<string> block, because that would offer the two notification entries for
                // plain lists too.
                case "System.Collections.ObjectModel.ObservableCollection`1[System.String]":
                {
                    // These twelve reads are identical to the List<string> block and in the same
                    // order. The two notification entries have no read.
                    _ = IList_string.Initialized;
                    _ = IReadOnlyList_string.Initialized;
                    _ = IEnumerable_char.Initialized;
                    _ = IReadOnlyList_System_Collections_Generic_IEnumerable_char_.Initialized;
                    // The IEnumerable_object read sits between the two IEnumerable<char> reads and
                    // the IEnumerable<object> list read, exactly as in the List<string> block.
                    _ = IEnumerable_object.Initialized;
                    _ = IReadOnlyList_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IReadOnlyList_System_Collections_IEnumerable.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_string.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IEnumerable_char_.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IEnumerable_System_Collections_IEnumerable.Initialized;
                    // The two notification entries come last, after the non-generic IList and
                    // IEnumerable, so the first 13 positions line up with the List<string> result.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID, Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID, Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr }
                    };
                }
                // These ten types are treated here as objects rather than collections: SslStream,
                // NetworkStream, MemoryStream, HttpRequestMessage, HttpResponseMessage and several
                // Task types. Each of them implements IDisposable, and that is the only entry they
                // get. No helper read is needed, because IDisposableMethods is not generic.
                case "System.Net.Security.SslStream":
                case "System.Threading.Tasks.Task`1[(System.Int32 result, System.UInt64 owner)`2[System.Int32,System.UInt64]]":
                case "System.Threading.Tasks.Task`1[System.String]":
                case "System.Threading.Tasks.Task`1[System.Boolean]":
                case "System.Threading.Tasks.Task`1[System.Int32]":
                case "System.Net.Http.HttpResponseMessage":
                case "System.IO.MemoryStream":
                case "System.Net.Sockets.NetworkStream":
                case "System.Net.Http.HttpRequestMessage":
                case "System.Threading.Tasks.Task`1[T]":
                {
                    // This is a one-entry array. Through this lookup, a COM caller of these
                    // objects finds only the IDisposable table.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This is an enumerator whose items are IReadOnlyList<byte>. IReadOnlyList<byte>
                // extends IEnumerable<byte>, which extends the non-generic IEnumerable, so by
                // covariance the enumerator also enumerates IEnumerable<byte> and IEnumerable.
                // There are seven reads but five entries, because three of the reads name element
                // types rather than enumerator views.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.IReadOnlyList`1[System.Byte]]":
                {
                    // Each element-type helper is read right before the enumerator helper built on
                    // it: IReadOnlyList of byte, then the enumerator of it, and so on.
                    _ = IReadOnlyList_byte.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IReadOnlyList_byte_.Initialized;
                    _ = IEnumerable_byte.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IEnumerable_byte_.Initialized;
                    // IEnumerable_object is read before the enumerator helper whose element type
                    // is IEnumerable<object>, following the same pairing.
                    _ = IEnumerable_object.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                    // The entries are enumerator views for IReadOnlyList<byte>, IEnumerable<byte>,
                    // IEnumerable<object> and IEnumerable, followed by IDisposable.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Byte>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Byte>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Byte>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Byte>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // A boxed KeyValuePair<string,int> gets one pair entry, like the other pair
                // blocks.
                case "System.Collections.Generic.KeyValuePair`2[System.String,System.Int32]":
                {
                    // This helper is also read by the string-to-int map blocks and by the
                    // string-to-int pair enumerator.
                    _ = KeyValuePair_string_int.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, global::System.Int32>.AbiToProjectionVftablePtr }
                    };
                }
                // List<long> and ReadOnlyCollection<long> get the long views plus the object
                // views, with the non-generic IList and IEnumerable last. That gives 5 reads and 7
                // entries.
                case "System.Collections.Generic.List`1[System.Int64]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Int64]":
                {
                    // The reads go list, read-only list, object read-only list, sequence, object
                    // sequence. That is the same order as the five generic entries.
                    _ = IList_long.Initialized;
                    _ = IReadOnlyList_long.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_long.Initialized;
                    _ = IEnumerable_object.Initialized;
                    // The entry order is IList<long>, IReadOnlyList<long>, IReadOnlyList<object>,
                    // IEnumerable<long>, IEnumerable<object>, IList, IEnumerable.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Int64>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Int64>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Int64>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Int64>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Int64>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Int64>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over the composition interface IVisualElement. The block
                // lists no other views for it, so there is one enumerator entry plus IDisposable.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Composition.IVisualElement]":
                {
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // The Guid enumerator has a Guid view, an object view and IDisposable. That gives
                // two reads and three entries.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Guid]":
                {
                    // The element view is read before the object view, in the same order as the
                    // first two entries.
                    _ = IEnumerator_System_Guid.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Guid>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Guid>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // int[] offers the same seven interfaces as the List<int> block further down, but
                // with the non-generic IList first, so it keeps its own block. Arrays implement
                // IList, IList<T> and IReadOnlyList<T>, which is where these list entries come
                // from.
                case "System.Int32[]":
                {
                    // The reads go list, read-only list, object read-only list, sequence, object
                    // sequence. That is the order of the generic entries that follow IList.
                    _ = IList_int.Initialized;
                    _ = IReadOnlyList_int.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_int.Initialized;
                    _ = IEnumerable_object.Initialized;
                    // The seven entries are IList, IList<int>, IReadOnlyList<int>,
                    // IReadOnlyList<object>, IEnumerable<int>, IEnumerable<object> and
                    // IEnumerable.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Int32>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Int32>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Int32>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over KeyValuePair<string,string>. The pair helper is read
                // first, then the enumerator helpers for the pair and for object. The entries
                // follow with IDisposable last.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.KeyValuePair`2[System.String,System.String]]":
                {
                    // The pair type helper is read even though no pair entry appears in this
                    // array. The same helper is read in the pair and map blocks for string to
                    // string.
                    _ = KeyValuePair_string_string.Initialized;
                    _ = IEnumerator_System_Collections_Generic_KeyValuePair_string__string_.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.String>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.String>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This is an enumerator whose items are the non-generic IList. IList extends
                // IEnumerable, so covariance adds an IEnumerator<IEnumerable> view. This block has
                // no object view.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.IList]":
                {
                    _ = IEnumerator_System_Collections_IList.Initialized;
                    _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IList>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IList>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // List<int> and ReadOnlyCollection<int> have the same reads as the int[] block and
                // the same seven entries, reordered so that IList is near the end.
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Int32]":
                case "System.Collections.Generic.List`1[System.Int32]":
                {
                    _ = IList_int.Initialized;
                    _ = IReadOnlyList_int.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_int.Initialized;
                    _ = IEnumerable_object.Initialized;
                    // IList is sixth here, just before IEnumerable, while in the int[] block it is
                    // first. That order difference is why the two cannot share a block.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Int32>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Int32>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Int32>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This is the string-to-int map and its ReadOnlyDictionary wrapper. It has the
                // same shape as the string-to-string block with Int32 as the value type: five
                // reads and five entries.
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.String,System.Int32]":
                case "System.Collections.Generic.Dictionary`2[System.String,System.Int32]":
                {
                    // The reads go writable map, read-only map, pair, pair sequence, object
                    // sequence.
                    _ = IDictionary_string_int.Initialized;
                    _ = IReadOnlyDictionary_string_int.Initialized;
                    _ = KeyValuePair_string_int.Initialized;
                    _ = IEnumerable_System_Collections_Generic_KeyValuePair_string__int_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, global::System.Int32>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Int32>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Int32>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Int32>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This read-only map from string to object has no writable map entry. It has four
                // reads and four entries.
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.String,System.Object]":
                {
                    // The map helper comes first, then the pair type, the pair sequence and the
                    // object sequence.
                    _ = IReadOnlyDictionary_string_object.Initialized;
                    _ = KeyValuePair_string_object.Initialized;
                    _ = IEnumerable_System_Collections_Generic_KeyValuePair_string__object_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // These are List and ReadOnlyCollection whose elements are byte[]. byte[]
                // implements IList, IList<byte>, IReadOnlyList<byte>, IEnumerable<byte> and
                // IEnumerable, and IReadOnlyList<T> is covariant, so the outer list is offered as
                // a read-only list of each of those types. It is also offered as a read-only list
                // of IReadOnlyList<object>, IEnumerable<object> and object. The sequence views
                // repeat the same eight, and with the two non-generic entries that makes 18
                // entries after 19 reads.
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Byte[]]":
                case "System.Collections.Generic.List`1[System.Byte[]]":
                {
                    // The first read is for the read-only list whose element type is the
                    // non-generic IList, matching the first entry in the array.
                    _ = IReadOnlyList_System_Collections_IList.Initialized;
                    // Element helpers such as IList_byte are read just before the read-only list
                    // helper that uses that element type. The same pattern holds for IReadOnlyList
                    // of byte and of object, and for IEnumerable of byte and of object.
                    _ = IList_byte.Initialized;
                    _ = IReadOnlyList_System_Collections_Generic_IList_byte_.Initialized;
                    _ = IReadOnlyList_byte.Initialized;
                    _ = IReadOnlyList_System_Collections_Generic_IReadOnlyList_byte_.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IReadOnlyList_System_Collections_Generic_IReadOnlyList_object_.Initialized;
                    _ = IEnumerable_byte.Initialized;
                    _ = IReadOnlyList_System_Collections_Generic_IEnumerable_byte_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    _ = IReadOnlyList_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IReadOnlyList_System_Collections_IEnumerable.Initialized;
                    // From here the reads switch to the sequence-of-element helpers, one for each
                    // view. They end with the non-generic IEnumerable as element type.
                    _ = IEnumerable_System_Collections_IList.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IList_byte_.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IReadOnlyList_byte_.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IReadOnlyList_object_.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IEnumerable_byte_.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IEnumerable_System_Collections_IEnumerable.Initialized;
                    // The array has eight read-only list entries, eight sequence entries, then the
                    // non-generic IList and IEnumerable. No generic IList entry appears in this
                    // block.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IList>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IList>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IList<global::System.Byte>>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IList<global::System.Byte>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Byte>>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Byte>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Byte>>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Byte>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IList>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IList>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IList<global::System.Byte>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IList<global::System.Byte>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Byte>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Byte>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Byte>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Byte>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // These are Collection and ReadOnlyCollection of HighlightEventDisplay. The
                // entries type the items as INotifyPropertyChanged and as object, so a COM caller
                // can see each item as an object that raises property change notifications. There
                // are four reads and six entries.
                case "System.Collections.ObjectModel.Collection`1[SelvoNor.Views.HighlightEventDisplay]":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[SelvoNor.Views.HighlightEventDisplay]":
                {
                    // The INotifyPropertyChanged helper is read before the object helper, first
                    // for the read-only list and then for the sequence.
                    _ = IReadOnlyList_System_ComponentModel_INotifyPropertyChanged.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_System_ComponentModel_INotifyPropertyChanged.Initialized;
                    _ = IEnumerable_object.Initialized;
                    // The order is read-only list of INotifyPropertyChanged, read-only list of
                    // object, sequence of each, then IList and IEnumerable.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This read-only map from string to string has four entries: read-only map, pair
                // sequence, object sequence and non-generic sequence. It uses the same four reads
                // as the string-to-Guid read-only map block, with the value type changed.
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.String,System.String]":
                {
                    // No writable map helper is read here. That agrees with the absence of an
                    // IDictionary entry in this array.
                    _ = IReadOnlyDictionary_string_string.Initialized;
                    _ = KeyValuePair_string_string.Initialized;
                    _ = IEnumerable_System_Collections_Generic_KeyValuePair_string__string_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.String>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.String>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // byte[] gets the seven interfaces of a typed array, with IList first. It has the
                // same shape as the int[] and Guid[] blocks.
                case "System.Byte[]":
                {
                    // The reads are byte list, byte read-only list, object read-only list, byte
                    // sequence and object sequence.
                    _ = IList_byte.Initialized;
                    _ = IReadOnlyList_byte.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_byte.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Byte>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Byte>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Byte>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Byte>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Byte>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Byte>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This is the enumerator of KeyValuePair<string,object>. The reads are the pair
                // helper, the pair enumerator helper and the object enumerator helper, and the
                // three entries end in IDisposable.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.KeyValuePair`2[System.String,System.Object]]":
                {
                    _ = KeyValuePair_string_object.Initialized;
                    _ = IEnumerator_System_Collections_Generic_KeyValuePair_string__object_.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over UIElement. UIElement has the three composition
                // interfaces and DependencyObject above it, so there are six views plus
                // IDisposable: six reads and seven entries.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.UIElement]":
                {
                    // UIElement is read first, then the composition interfaces, DependencyObject
                    // and object.
                    _ = IEnumerator_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This is the writable map from string to object and its ReadOnlyDictionary
                // wrapper. It has five reads and five entries, with the writable map entry first.
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.String,System.Object]":
                case "System.Collections.Generic.Dictionary`2[System.String,System.Object]":
                {
                    // The same four non-map helpers are read here as in the string-to-object
                    // read-only map block, plus the writable map helper at the front.
                    _ = IDictionary_string_object.Initialized;
                    _ = IReadOnlyDictionary_string_object.Initialized;
                    _ = KeyValuePair_string_object.Initialized;
                    _ = IEnumerable_System_Collections_Generic_KeyValuePair_string__object_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This block is ObservableCollection over five application types. It has object
                // views, the non-generic IList and IEnumerable, and the two notification entries:
                // 2 reads and 6 entries. Compared with the List and ReadOnlyCollection group for
                // the same element types, it adds INotifyCollectionChanged and
                // INotifyPropertyChanged.
                case "System.Collections.ObjectModel.ObservableCollection`1[SelvoNor.Models.CaptureDevice]":
                case "System.Collections.ObjectModel.ObservableCollection`1[SelvoNor.Views.UserKeywordDisplay]":
                case "System.Collections.ObjectModel.ObservableCollection`1[SelvoNor.Models.MediaFormat]":
                case "System.Collections.ObjectModel.ObservableCollection`1[SelvoNor.Views.TicketRowVm]":
                case "System.Collections.ObjectModel.ObservableCollection`1[SelvoNor.Views.MessageVm]":
                {
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_object.Initialized;
                    // As in every ObservableCollection block in this switch, the two notification
                    // entries come last.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID, Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID, Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over IVisualElement2. Like the other composition-interface
                // enumerators, it has one view plus IDisposable.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Composition.IVisualElement2]":
                {
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // The int enumerator has an Int32 view, an object view and IDisposable. That gives
                // two reads and three entries.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Int32]":
                {
                    _ = IEnumerator_int.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Int32>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // DisplayArea[] gets typed array views for DisplayArea plus object, with IList
                // first: five reads and seven entries. Unlike the XAML element arrays, this block
                // lists no base views for DisplayArea.
                case "Microsoft.UI.Windowing.DisplayArea[]":
                {
                    // The reads are DisplayArea list, DisplayArea read-only list, object read-only
                    // list, DisplayArea sequence and object sequence.
                    _ = IList_Microsoft_UI_Windowing_DisplayArea.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Windowing_DisplayArea.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_Microsoft_UI_Windowing_DisplayArea.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Windowing.DisplayArea>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Windowing.DisplayArea>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Windowing.DisplayArea>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Windowing.DisplayArea>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Windowing.DisplayArea>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Windowing.DisplayArea>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over DependencyObject, which is where the XAML class chain in
                // this switch ends. Only the DependencyObject and object views appear, with
                // IDisposable.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.DependencyObject]":
                {
                    _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // List and ReadOnlyCollection of UIElement follow the Border list block with the
                // chain shortened to UIElement and DependencyObject. The views are UIElement, the
                // three composition interfaces, DependencyObject and object, each as read-only
                // list and as sequence. That gives 13 reads and 15 entries.
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[Microsoft.UI.Xaml.UIElement]":
                case "System.Collections.Generic.List`1[Microsoft.UI.Xaml.UIElement]":
                {
                    // The generic IList helper is read for UIElement alone, because IList<T> is
                    // not covariant.
                    _ = IList_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    // The sequence helpers repeat the six element types of the read-only list
                    // helpers above, in the same order.
                    _ = IEnumerable_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IEnumerable_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IEnumerable_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IEnumerable_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    _ = IEnumerable_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IEnumerable_object.Initialized;
                    // The array starts with IList<UIElement>, then six read-only list views and
                    // six sequence views, and ends with the two non-generic entries.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // Guid[] gets a Guid view and an object view as a typed array, with IList first: 5
                // reads and 7 entries.
                case "System.Guid[]":
                {
                    // The reads follow the order of the generic entries after IList: list,
                    // read-only list, object read-only list, sequence, object sequence.
                    _ = IList_System_Guid.Initialized;
                    _ = IReadOnlyList_System_Guid.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_System_Guid.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Guid>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Guid>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Guid>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Guid>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Guid>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Guid>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over KeyValuePair<string,Guid>. Its pair helper is shared
                // with the map and pair blocks for the same key and value types.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.KeyValuePair`2[System.String,System.Guid]]":
                {
                    // The pair type is read before the pair enumerator helper, then the object
                    // enumerator helper.
                    _ = KeyValuePair_string_System_Guid.Initialized;
                    _ = IEnumerator_System_Collections_Generic_KeyValuePair_string__global__System_Guid_.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Guid>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Guid>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This is the writable map from string to Guid and its ReadOnlyDictionary wrapper.
                // Unlike the ConstantSplittableMap block for the same types, it includes the
                // IDictionary entry, for five entries in total.
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.String,System.Guid]":
                case "System.Collections.Generic.Dictionary`2[System.String,System.Guid]":
                {
                    // The reads go writable map, read-only map, pair, pair sequence and object
                    // sequence.
                    _ = IDictionary_string_System_Guid.Initialized;
                    _ = IReadOnlyDictionary_string_System_Guid.Initialized;
                    _ = KeyValuePair_string_System_Guid.Initialized;
                    _ = IEnumerable_System_Collections_Generic_KeyValuePair_string__global__System_Guid_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, global::System.Guid>.IID, Vtable = global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, global::System.Guid>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Guid>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Guid>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Guid>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Guid>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator's items are IEnumerable<byte>. It has views for
                // IEnumerable<byte> and the non-generic IEnumerable, plus IDisposable. Of its
                // three reads, the first is for the element type, not for a view.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.IEnumerable`1[System.Byte]]":
                {
                    _ = IEnumerable_byte.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IEnumerable_byte_.Initialized;
                    _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Byte>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Byte>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator's items are the non-generic IEnumerable. It has one view and
                // IDisposable.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.IEnumerable]":
                {
                    _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // string[] has the 13 interfaces of the List<string> block, with the non-generic
                // IList moved to the front. Every array block in this switch places IList first.
                case "System.String[]":
                {
                    // The twelve reads are the same as for List<string>, in the same order.
                    _ = IList_string.Initialized;
                    _ = IReadOnlyList_string.Initialized;
                    _ = IEnumerable_char.Initialized;
                    _ = IReadOnlyList_System_Collections_Generic_IEnumerable_char_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    _ = IReadOnlyList_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IReadOnlyList_System_Collections_IEnumerable.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_string.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IEnumerable_char_.Initialized;
                    _ = IEnumerable_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IEnumerable_System_Collections_IEnumerable.Initialized;
                    // The array holds IList first, then IList<string>, five read-only list views,
                    // five sequence views and IEnumerable.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This read-only map from string to int has four reads, four entries and no
                // writable map entry.
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.String,System.Int32]":
                {
                    // The read-only map helper comes first, then the pair helper, the pair
                    // sequence helper and the object sequence helper.
                    _ = IReadOnlyDictionary_string_int.Initialized;
                    _ = KeyValuePair_string_int.Initialized;
                    _ = IEnumerable_System_Collections_Generic_KeyValuePair_string__int_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<global::System.String, global::System.Int32>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Int32>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Int32>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator's items are IEnumerable<char>. It has a view for
                // IEnumerable<char>, a view for the non-generic IEnumerable, and IDisposable.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.IEnumerable`1[System.Char]]":
                {
                    _ = IEnumerable_char.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IEnumerable_char_.Initialized;
                    _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over string. Its views are string, IEnumerable<char>,
                // IEnumerable<object>, IEnumerable and object, followed by IDisposable. It has
                // seven reads for six entries, because two of the reads are the element helpers
                // for IEnumerable<char> and IEnumerable<object>.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.String]":
                {
                    // The string enumerator helper comes first. Each generic element helper is
                    // then read just before the enumerator helper built on it.
                    _ = IEnumerator_string.Initialized;
                    _ = IEnumerable_char.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IEnumerable_char_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                    // The object enumerator helper is read last, matching the object view's place
                    // as the last entry before IDisposable.
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.String>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Char>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // The byte enumerator has a Byte view, an object view and IDisposable.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Byte]":
                {
                    _ = IEnumerator_byte.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Byte>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Byte>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // The DisplayArea enumerator has a DisplayArea view, an object view and
                // IDisposable. It has two reads and three entries.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Windowing.DisplayArea]":
                {
                    _ = IEnumerator_Microsoft_UI_Windowing_DisplayArea.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Windowing.DisplayArea>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Windowing.DisplayArea>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator's items are IEnumerable<object>. It has views for
                // IEnumerable<object> and the non-generic IEnumerable, plus IDisposable. Its first
                // read is for the element type.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.IEnumerable`1[System.Object]]":
                {
                    _ = IEnumerable_object.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // DeviceInformation[] from Windows.Devices.Enumeration gets typed array views for
                // DeviceInformation and object, with IList first: five reads and seven entries.
                case "Windows.Devices.Enumeration.DeviceInformation[]":
                {
                    // The reads are DeviceInformation list, DeviceInformation read-only list,
                    // object read-only list, DeviceInformation sequence and object sequence.
                    _ = IList_Windows_Devices_Enumeration_DeviceInformation.Initialized;
                    _ = IReadOnlyList_Windows_Devices_Enumeration_DeviceInformation.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_Windows_Devices_Enumeration_DeviceInformation.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::Windows.Devices.Enumeration.DeviceInformation>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::Windows.Devices.Enumeration.DeviceInformation>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Windows.Devices.Enumeration.DeviceInformation>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Windows.Devices.Enumeration.DeviceInformation>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Windows.Devices.Enumeration.DeviceInformation>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Windows.Devices.Enumeration.DeviceInformation>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over IAnimationObject. It has one view and IDisposable, the
                // same shape as the IVisualElement and IVisualElement2 adapters.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Composition.IAnimationObject]":
                {
                    _ = IEnumerator_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over FrameworkElement. Its views are FrameworkElement, the
                // three composition interfaces, UIElement, DependencyObject and object, then
                // IDisposable: seven reads and eight entries.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.FrameworkElement]":
                {
                    // FrameworkElement is read first, then the composition interfaces, then the
                    // rest of the chain below it.
                    _ = IEnumerator_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over SelectorItem. It has the ComboBoxItem adapter's views
                // without ComboBoxItem: SelectorItem, the composition interfaces, ContentControl,
                // Control, FrameworkElement, UIElement, DependencyObject and object. That gives 10
                // reads and 11 entries.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.Controls.Primitives.SelectorItem]":
                {
                    // The reads mirror the entry order exactly, and IDisposable again has no read.
                    _ = IEnumerator_Microsoft_UI_Xaml_Controls_Primitives_SelectorItem.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_Controls_ContentControl.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_Controls_Control.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Primitives.SelectorItem>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Primitives.SelectorItem>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.ContentControl>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.ContentControl>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Control>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Control>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator's items are IList<byte>. IList<byte> extends IEnumerable<byte>,
                // so the views are IList<byte>, IEnumerable<byte>, IEnumerable<object> and
                // IEnumerable, plus IDisposable. Seven reads give five entries, because three of
                // the reads are element helpers.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.IList`1[System.Byte]]":
                {
                    // Each element helper, such as IList_byte, is read just before the enumerator
                    // helper that uses it as its element type.
                    _ = IList_byte.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IList_byte_.Initialized;
                    _ = IEnumerable_byte.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IEnumerable_byte_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IList<global::System.Byte>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IList<global::System.Byte>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Byte>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Byte>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // object[] is the smallest typed-array block. Its entries are IList,
                // IList<object>, IReadOnlyList<object>, IEnumerable<object> and IEnumerable: 3
                // reads and 5 entries.
                case "System.Object[]":
                {
                    // The three reads are list, read-only list and sequence of object, the only
                    // element type in this block.
                    _ = IList_object.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator's items are IReadOnlyList<object>. Its views are
                // IReadOnlyList<object>, IEnumerable<object> and IEnumerable, plus IDisposable,
                // giving five reads and four entries.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.IReadOnlyList`1[System.Object]]":
                {
                    // The element helpers for IReadOnlyList<object> and IEnumerable<object> are
                    // read just before their enumerator helpers.
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IReadOnlyList_object_.Initialized;
                    _ = IEnumerable_object.Initialized;
                    _ = IEnumerator_System_Collections_Generic_IEnumerable_object_.Initialized;
                    _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IReadOnlyList<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<global::System.Object>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // ReadOnlyCollection<Guid> has the same seven interfaces as Guid[], with IList
                // sixth instead of first. This block has only one label.
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Guid]":
                {
                    // These reads are identical to the Guid[] block and in the same order.
                    _ = IList_System_Guid.Initialized;
                    _ = IReadOnlyList_System_Guid.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_System_Guid.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Guid>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Guid>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Guid>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Guid>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Guid>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Guid>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // The object enumerator has one read and two entries. Its object view also appears
                // in most other enumerator-adapter blocks.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Object]":
                {
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // ObservableCollection<HighlightEventDisplay> takes the six entries of the
                // Collection and ReadOnlyCollection block for the same element type and adds the
                // two notification entries, for eight in total.
                case "System.Collections.ObjectModel.ObservableCollection`1[SelvoNor.Views.HighlightEventDisplay]":
                {
                    // These four reads are identical to the HighlightEventDisplay collection
                    // block. The notification entries have no read.
                    _ = IReadOnlyList_System_ComponentModel_INotifyPropertyChanged.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_System_ComponentModel_INotifyPropertyChanged.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID, Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID, Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr }
                    };
                }
                // HashSet<int> gets three sequence entries and no list entries: IEnumerable<int>,
                // IEnumerable<object> and IEnumerable.
                case "System.Collections.Generic.HashSet`1[System.Int32]":
                {
                    // There are two reads for the two generic entries.
                    _ = IEnumerable_int.Initialized;
                    _ = IEnumerable_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Int32>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Int32>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // A boxed KeyValuePair<string,string> gets one pair entry.
                case "System.Collections.Generic.KeyValuePair`2[System.String,System.String]":
                {
                    // This helper is shared with the string-to-string map blocks and with the pair
                    // enumerator block.
                    _ = KeyValuePair_string_string.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, global::System.String>.IID, Vtable = global::ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, global::System.String>.AbiToProjectionVftablePtr }
                    };
                }
                // The DeviceInformation enumerator has a DeviceInformation view, an object view
                // and IDisposable.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Windows.Devices.Enumeration.DeviceInformation]":
                {
                    _ = IEnumerator_Windows_Devices_Enumeration_DeviceInformation.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Windows.Devices.Enumeration.DeviceInformation>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Windows.Devices.Enumeration.DeviceInformation>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over Border. Border derives from FrameworkElement, not from
                // Control, so the views skip Control and ContentControl. They are Border, the
                // three composition interfaces, FrameworkElement, UIElement, DependencyObject and
                // object: 8 reads and 9 entries.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.Controls.Border]":
                {
                    // The reads follow the same order as the Border list block's sequence helpers,
                    // with enumerator helpers in place of sequence helpers.
                    _ = IEnumerator_Microsoft_UI_Xaml_Controls_Border.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Border>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Controls.Border>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // This enumerator is over KeyValuePair<string,int>. It reads the pair helper, the
                // pair enumerator helper and the object enumerator helper, then returns three
                // entries.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.KeyValuePair`2[System.String,System.Int32]]":
                {
                    _ = KeyValuePair_string_int.Initialized;
                    _ = IEnumerator_System_Collections_Generic_KeyValuePair_string__int_.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Int32>>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Int32>>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // The long enumerator has an Int64 view, an object view and IDisposable.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Int64]":
                {
                    _ = IEnumerator_long.Initialized;
                    _ = IEnumerator_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Int64>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Int64>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // ComboBoxItem[] has the longest result in this switch. Its entries are IList,
                // IList<ComboBoxItem>, eleven read-only list views and eleven sequence views, then
                // IEnumerable. Those views cover ComboBoxItem, the composition interfaces,
                // SelectorItem, ContentControl, Control, FrameworkElement, UIElement,
                // DependencyObject and object, giving 23 reads and 25 entries.
                case "Microsoft.UI.Xaml.Controls.ComboBoxItem[]":
                {
                    // The generic IList helper is read for ComboBoxItem alone, because IList<T> is
                    // not covariant.
                    _ = IList_Microsoft_UI_Xaml_Controls_ComboBoxItem.Initialized;
                    // The eleven read-only list helpers run from ComboBoxItem through the
                    // composition interfaces and the class chain to object.
                    _ = IReadOnlyList_Microsoft_UI_Xaml_Controls_ComboBoxItem.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Xaml_Controls_Primitives_SelectorItem.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Xaml_Controls_ContentControl.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Xaml_Controls_Control.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IReadOnlyList_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    // The eleven sequence helpers repeat the same element types in the same order.
                    _ = IEnumerable_Microsoft_UI_Xaml_Controls_ComboBoxItem.Initialized;
                    _ = IEnumerable_Microsoft_UI_Composition_IAnimationObject.Initialized;
                    _ = IEnumerable_Microsoft_UI_Composition_IVisualElement.Initialized;
                    _ = IEnumerable_Microsoft_UI_Composition_IVisualElement2.Initialized;
                    _ = IEnumerable_Microsoft_UI_Xaml_Controls_Primitives_SelectorItem.Initialized;
                    _ = IEnumerable_Microsoft_UI_Xaml_Controls_ContentControl.Initialized;
                    _ = IEnumerable_Microsoft_UI_Xaml_Controls_Control.Initialized;
                    _ = IEnumerable_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                    _ = IEnumerable_Microsoft_UI_Xaml_UIElement.Initialized;
                    _ = IEnumerable_Microsoft_UI_Xaml_DependencyObject.Initialized;
                    _ = IEnumerable_object.Initialized;
                    // Worked lookup: a request for IReadOnlyList<Control> finds the ninth entry.
                    // The entries run IList, IList<ComboBoxItem>, then read-only lists of
                    // ComboBoxItem, IAnimationObject, IVisualElement, IVisualElement2,
                    // SelectorItem, ContentControl and Control.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>.IID, Vtable = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Controls.Primitives.SelectorItem>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Controls.Primitives.SelectorItem>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Controls.ContentControl>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Controls.ContentControl>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Controls.Control>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Controls.Control>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Controls.Primitives.SelectorItem>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Controls.Primitives.SelectorItem>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Controls.ContentControl>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Controls.ContentControl>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Controls.Control>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Controls.Control>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.UIElement>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
                // A boxed KeyValuePair<string,object> gets one pair entry.
                case "System.Collections.Generic.KeyValuePair`2[System.String,System.Object]":
                {
                    // This helper is shared with the string-to-object map blocks and with the pair
                    // enumerator block.
                    _ = KeyValuePair_string_object.Initialized;
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, global::System.Object>.AbiToProjectionVftablePtr }
                    };
                }
                // LutCardItem[] types its items as INotifyPropertyChanged and object, with IList
                // first: 4 reads and 6 entries.
                case "SelvoNor.Controls.LutCardItem[]":
                {
                    _ = IReadOnlyList_System_ComponentModel_INotifyPropertyChanged.Initialized;
                    _ = IReadOnlyList_object.Initialized;
                    _ = IEnumerable_System_ComponentModel_INotifyPropertyChanged.Initialized;
                    _ = IEnumerable_object.Initialized;
                    // These are the same four generic entries as the HighlightEventDisplay
                    // collection block, with IList moved from fifth place to first, as in every
                    // array block here.
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IListMethods.IID, Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.IID, Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = global::ABI.System.Collections.IEnumerableMethods.IID, Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                }
            }
            // This return is reached only when no label matched the type's text. That includes
            // unlisted types, types whose ToString text differs from every label, and types
            // renamed or moved since the labels were written. Null means this lookup has no
            // entries for the type.
            return null;
        }
    }
}
