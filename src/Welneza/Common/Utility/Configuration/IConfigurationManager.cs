/*
 * Reads a named configuration item as a flag, integer, duration, text or enum; the typed getters
 * return nullable values.
 */
using System;

namespace Welneza.Common.Utility.Configuration
{
  public interface IConfigurationManager
  {
    bool? GetFlag(string item);

    int? GetInt(string item);

    TimeSpan? GetDuration(string item);

    string GetText(string item);

    T? GetEnum<T>(string item) where T : struct;
  }
}
