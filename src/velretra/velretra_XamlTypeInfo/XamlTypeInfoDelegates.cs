/*
 * Delegate signatures over untyped objects: create an instance, read or write a value on an
 * instance, and add an item to a collection or a keyed item to a dictionary.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using Windows.UI;
using Windows.UI.Popups;
using Windows.ApplicationModel.Resources;

namespace velretra.velretra_XamlTypeInfo
{
	delegate object Activator();
	delegate object Getter(object instance);
	delegate void Setter(object instance, object value);
	delegate void AddToCollection(object instance, object item);
	delegate void AddToDictionary(object instance, object key, object item);
}
