/*
 * Bridges .NET async work to JavaScript promise callbacks in CefSharp: run the action, then call
 * resolve, or on any exception call reject with the exception's text.
 */
using System;
using System.Threading.Tasks;
using CefSharp;

namespace ArcAir.Common
{
    public class CefSharpHelperMethods
    {
        /// <summary>
        /// If resolve is disposed or cannot execute, the action is skipped and neither callback is
        /// called. An exception thrown by reject itself is not caught.
        /// </summary>
        public static async Task Promisify(IJavascriptCallback resolve, IJavascriptCallback reject, Func<Task> action)
        {
            try
            {
                if (!resolve.IsDisposed && resolve.CanExecute)
                    await action();

                if (!resolve.IsDisposed && resolve.CanExecute)
                    await resolve.ExecuteAsync();
            }
            catch (Exception ex)
            {
                if (!reject.IsDisposed && reject.CanExecute)
                    await reject.ExecuteAsync(ex.ToString());
            }
        }

        /// <summary>
        /// Same flow, but passes the action's result to resolve. If the first check fails, retVal
        /// stays default(T).
        /// </summary>
        public static async Task Promisify<T>(IJavascriptCallback resolve, IJavascriptCallback reject, Func<Task<T>> action)
        {
            try
            {
                var retVal = default(T);

                if (!resolve.IsDisposed && resolve.CanExecute)
                    retVal = await action();

                if (!resolve.IsDisposed && resolve.CanExecute)
                    await resolve.ExecuteAsync(retVal);
            }
            catch (Exception ex)
            {
                if (!reject.IsDisposed && reject.CanExecute)
                    await reject.ExecuteAsync(ex.ToString());
            }
        }
    }
}
