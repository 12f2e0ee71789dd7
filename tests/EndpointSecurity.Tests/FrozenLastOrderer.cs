using System.Collections.Generic;
using Xunit;
using Xunit.Abstractions;

namespace EndpointSecurity.Tests
{
    /// <summary>
    /// Runs the licence freeze tests last: once frozen, the plug-in stays frozen for the rest of
    /// the run, as only the server can lift it.
    /// </summary>
    public class FrozenLastOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            List<ITestCollection> frozen = new List<ITestCollection>();
            foreach (ITestCollection collection in testCollections)
            {
                if (collection.DisplayName.Contains("Frozen"))
                {
                    frozen.Add(collection);
                }
                else
                {
                    yield return collection;
                }
            }
            foreach (ITestCollection collection in frozen)
            {
                yield return collection;
            }
        }
    }
}
