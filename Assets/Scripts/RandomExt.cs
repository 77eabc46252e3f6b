/*
 * Fills eight random bytes and reads them as a signed 64-bit long.
 */
using System;

public static class RandomExt {
  public static long NextInt64(this System.Random rnd) {
    var buffer = new byte[8];
    rnd.NextBytes(buffer);
    return BitConverter.ToInt64(buffer, 0);
  }
}
