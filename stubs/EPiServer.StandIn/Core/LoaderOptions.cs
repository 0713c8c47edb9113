/*
 * Stand-in for the CMS framework: the options a load runs with.
 */
using System.Collections;

namespace EPiServer.Core;

public class LoaderOptions : IEnumerable<LoaderOption>
{
    private readonly List<LoaderOption> _options = [];

    public void Add(LoaderOption option) => _options.Add(option);

    public IEnumerator<LoaderOption> GetEnumerator() => _options.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
