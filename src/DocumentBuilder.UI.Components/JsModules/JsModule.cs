/*
 * Base for JavaScript modules imported on demand: LoadJsModule imports ModulePath and keeps the
 * reference, which DisposeAsync releases once loaded.
 */
using Microsoft.JSInterop;

namespace DocumentBuilder.UI.Components.JsModules;

internal abstract class JsModule(IJSRuntime jsRuntime) : IAsyncDisposable
{
    public abstract string ModulePath { get; }

    /// <summary>
    /// Stays null until LoadJsModule runs, so derived calls made earlier fail.
    /// </summary>
    protected IJSObjectReference _module = null!;
    private readonly IJSRuntime _jsRuntime = jsRuntime;

    public async Task LoadJsModule()
    {
        _module = await _jsRuntime.InvokeAsync<IJSObjectReference>("import", ModulePath);
    }

    public async ValueTask DisposeAsync()
    {
        if (_module != null) await _module.DisposeAsync();
    }
}
