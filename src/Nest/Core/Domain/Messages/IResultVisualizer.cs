/*
 * Contract for showing one game Result per Visualize call.
 */
namespace Nest.Core.Domain.Messages
{
    public interface IResultVisualizer
    {
        void Visualize(Result result);
    }
}
