/*
 * Immutable pair of unsigned line and offset values marking one point.
 */
namespace OnlineMode.Application.BoundaryObjects;

public readonly struct Position
{
   public uint Line { get; }
   public uint Offset { get; }

   public Position(uint line, uint offset)
   {
      Line = line;
      Offset = offset;
   }
}
