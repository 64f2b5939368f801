// ReSharper disable once CheckNamespace
namespace Datadog.VisualStudio.Core.Models
{
    internal class HashCode
    {
        private int value = 17;

        public void Add<T>(T value)
        {
            // Each added value is folded in as the running total times 31 plus its hash. Null adds
            // zero, and the order of calls changes the result.
            this.value = (this.value * 31) + (value?.GetHashCode() ?? 0);
        }

        public int ToHashCode() => value;
    }
}
