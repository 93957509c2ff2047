// Stand-in for the maker's TELTATRO.Blicks.Contracts (not served here): what a host needs to load a
// Blick plug-in, with only the members this project calls.
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.Blicks.Contracts;

public interface IBlick
{
    string Name { get; }
    string Version { get; }
    string Group { get; }
    void ConfigureServices(IServiceCollection services);
    IEnumerable<BlickNavItem> GetNavItems();
    IEnumerable<BlickWidget> GetWidgets();
}

public record BlickNavItem(string Title, string? Route, string? Icon, IEnumerable<BlickNavItem>? Children);

public record BlickWidget(string Title, Type ComponentType);
