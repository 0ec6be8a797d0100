using System;
using System.Globalization;
using System.Reflection;
using BralaVik.Helpers;
using BralaVik.PageModels;
using BralaVik.Pages;
using Xamarin.Forms;

namespace BralaVik.Services
{
    /// <summary>
    /// View Model Locator is a mechanism to dependency inject the View Model to the View 
    /// so you don't have to manually here is how you wire up the view to the model via code.
    /// But it makes testing very difficult in xaml
    /// </summary>
    public static class ViewModelLocator
    {
        /// <summary>
        /// Wire View Model with valid implementation must create a page file .xaml.cs with a matching 
        /// View Model file .xaml.cs in the pageModels directory.
        /// ViewModel when created with this, will be automatically injected in the constructor
        /// </summary>
        /// <typeparam name="T">Page type</typeparam>
        /// <param name="parameters">Generic parameters to initialise the page and view model</param>
        /// <returns>Page with View Model Bound if success, otherwise returns null</returns>
        public static BasePage WireViewModel<T>(object parameters = null) where T : BasePage, new()
        {
            try
            {
                var pageToMap = new T();
                // Maps by convention, for example BralaVik.Pages.HomePage to
                // BralaVik.PageModels.HomePageModel, with "Model" appended by the format below.
                // The page's assembly name is added so Type.GetType can find the type.
                string viewModelTypeName = typeof(T).FullName.Replace(".Pages.", ".PageModels.");
                string viewModelAssemblyName =
                    typeof(T).GetTypeInfo().Assembly.FullName;
                String viewModelAssemblyQualifiedName =
                    String.Format(CultureInfo.InvariantCulture, "{0}Model, {1}", viewModelTypeName, viewModelAssemblyName);

                return Mapping(viewModelAssemblyQualifiedName, pageToMap, parameters);
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                // Any failure, including page construction, is logged and returns null.
                return null;
            }
        }

        /// <summary>
        /// Unlike the generic overload, exceptions here reach the caller. The type must derive from
        /// BasePage or the cast throws.
        /// </summary>
        public static BasePage WireViewModel(Type type, object parameters = null)
        {
            var pageToMap = (BasePage)Activator.CreateInstance(type);
            string viewModelTypeName = pageToMap.GetType().FullName.Replace(".Pages.", ".PageModels.");
            string viewModelAssemblyName =
                pageToMap.GetType().GetTypeInfo().Assembly.FullName;
            String viewModelAssemblyQualifiedName =
                String.Format(CultureInfo.InvariantCulture, "{0}Model, {1}", viewModelTypeName, viewModelAssemblyName);

            return Mapping(viewModelAssemblyQualifiedName, pageToMap, parameters);
        }

        private static BasePage Mapping(string viewModelAssemblyName, BasePage pageToMap, object parameters)
        {
            Type viewModelType = Type.GetType(viewModelAssemblyName);
            // Returns null when no matching type exists or the resolved object is not a
            // BasePageModel.
            if (viewModelType == null) return null;

            var viewModel = DependencyInjectionManager.Resolve(viewModelType) as BasePageModel;

            if (viewModel == null) return null;

            // The page is bound and its events hooked before Init, so Init runs with the page
            // already wired.
            pageToMap.BindingContext = viewModel;
            pageToMap.Appearing += viewModel.ViewIsAppearing;
            pageToMap.Disappearing += viewModel.ViewIsDisappearing;

            viewModel.Init(parameters);
            return pageToMap;
        }
    }
}
