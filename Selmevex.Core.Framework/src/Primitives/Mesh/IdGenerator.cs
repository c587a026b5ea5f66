/*
 * Hands out increasing integer ids from one static counter starting at 300.
 */
namespace Selmevex.Core.Framework.Primitives.Mesh {
  public static class IdGenerator {

    private static int idGenerator = 300;

    public static int NewId() {
      return idGenerator++;
    }
  }
}
