/*
 * Immutable pair of Position values marking a start and an end.
 */
namespace OnlineMode.Application.BoundaryObjects;

public readonly struct Range
{
   public Position Start { get; }
   public Position End { get; }

   public Range(Position start, Position end)
   {
      Start = start;
      End = end;
   }
}
