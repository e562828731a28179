/*
 * Declares an empty generic unsafe class restricted to value types.
 */
using MilaVio.Common.Tools.Isis;

namespace MilaVio.Img
{
  unsafe class RallazoImage_ProcessTools<T> where T : struct
  {
  }
}
