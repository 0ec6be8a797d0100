// Stands in for Syncfusion.Core.XForms (Syncfusion.XForms.Core): the plumbing the other stand-in controls share.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.Core
{
    /// <summary>
    /// Template and binding-context helpers for the stand-in controls: they build views from
    /// DataTemplates and hand their binding context to the parts they hold in properties.
    /// </summary>
    public static class ControlSupport
    {
        /// <summary>
        /// Builds the view of a template (a ViewCell gives its View). With an item, the view is
        /// bound to it; a DataTemplateSelector picks the template for the item first.
        /// </summary>
        public static View CreateView(DataTemplate template, object item, BindableObject container, bool bindToItem)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, container);
            }

            var content = template?.CreateContent();
            var view = content is ViewCell cell ? cell.View : content as View;
            if (view != null && bindToItem)
            {
                view.BindingContext = item;
            }
            return view;
        }

        /// <summary>
        /// Moves a collection-changed handler from the old items source to the new one.
        /// </summary>
        public static void Watch(object oldItems, object newItems, NotifyCollectionChangedEventHandler handler)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= handler;
            }
            if (newItems is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += handler;
            }
        }

        /// <summary>
        /// Gives a part (or every part of a collection) the owner's binding context, unless the
        /// part has its own.
        /// </summary>
        public static void Inherit(BindableObject owner, object part)
        {
            if (part is BindableObject bindable)
            {
                BindableObject.SetInheritedBindingContext(bindable, owner.BindingContext);
            }
            else if (part is IEnumerable items && !(part is string))
            {
                foreach (var item in items)
                {
                    if (item is BindableObject child)
                    {
                        BindableObject.SetInheritedBindingContext(child, owner.BindingContext);
                    }
                }
            }
        }
    }
}
