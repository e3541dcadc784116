/*
 * One static T per type: new T() for classes, default for structs.
 */
namespace ExEngine {
  public class ExSingleton<T> where T : new() {
    public static T Instance {
      get {
        return instance;
      }
    }
    private static readonly T instance = default(T) == null ? new T () : default(T);
  }
}
