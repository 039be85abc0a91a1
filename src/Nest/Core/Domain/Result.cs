using System;

namespace Nest.Core.Domain
{
    /// <summary>
    /// One thing that happened in the game, sent to every result receiver. ResultData holds the
    /// message that goes with the ResultType.
    /// </summary>
    [Serializable]
    public class Result
    {
        public Result()
        {
        }

        public Result(int id)
        {
            Id = id;
        }

        public int Id { get; set; }

        public ResultType ResultType { get; set; }

        public object ResultData { get; set; }

        public override string ToString()
        {
            return "Result #" + Id + " " + ResultType + (ResultData == null ? "" : ": " + ResultData);
        }
    }
}
