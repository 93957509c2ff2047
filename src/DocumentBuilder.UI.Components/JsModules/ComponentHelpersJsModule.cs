/*
 * Wraps the package's browser.js; LoadJsModule must finish before AddClickListenerToMergeFields is
 * called.
 */
using Microsoft.JSInterop;

namespace DocumentBuilder.UI.Components.JsModules;

internal class ComponentHelpersJsModule(IJSRuntime jsRuntime) : JsModule(jsRuntime)
{
    public override string ModulePath =>
        "./_content/DocumentBuilder.UI.Components/browser.js";

    public async ValueTask AddClickListenerToMergeFields()
    {
        await _module.InvokeVoidAsync("addClickListenerToMergeFields");
    }
}
