/*
 * Declares a PlayerVisualizer subclass that only adds an empty constructor.
 */
using Nest.Core.Domain;
using Nest.Core;

public class EnemyPlayerVisualizer: PlayerVisualizer
{
    public EnemyPlayerVisualizer()
    {
    }
}
