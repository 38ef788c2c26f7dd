/*
 * Imitates the browser's local storage for bUnit. One handler takes setItem and removeItem calls
 * and changes the shared dictionary, and the nested Reader answers getItem from the same
 * dictionary.
 */
using Bunit;
using Microsoft.JSInterop.Infrastructure;

namespace Talletro.ERP.GARRANOR.Tests;

/// <summary>The browser's local storage, kept in a dictionary behind bUnit's JS interop: what the app stores, it reads back.</summary>
class LocalStorage(Dictionary<string, string> items) : JSRuntimeInvocationHandler(i => i.Identifier is "localStorage.setItem" or "localStorage.removeItem", false)
{
    /// <summary>
    /// Both identifiers this handler accepts return nothing, so the handler only updates the
    /// dictionary and completes the call.
    /// </summary>
    protected override Task<IJSVoidResult> HandleAsync(JSRuntimeInvocation invocation)
    {
        var key = (string)invocation.Arguments[0]!;
        if (invocation.Identifier == "localStorage.setItem")
            items[key] = (string)invocation.Arguments[1]!;
        else
            items.Remove(key);
        SetVoidResult();
        // SetVoidResult completes the invocation, and the base method returns that completed task.
        return base.HandleAsync(invocation);
    }

    public class Reader(Dictionary<string, string> items) : JSRuntimeInvocationHandler<string?>(i => i.Identifier == "localStorage.getItem", false)
    {
        protected override Task<string?> HandleAsync(JSRuntimeInvocation invocation)
        {
            // A key that was never stored gives null, as the browser's getItem does.
            SetResult(items.GetValueOrDefault((string)invocation.Arguments[0]!));
            return base.HandleAsync(invocation);
        }
    }
}
