namespace AttractionLibrary.Common
  {
 /// <summary>
 /// Implemented by objects which need explicit initialization. The 
 /// Initialize() method should only be called once. 
 /// </summary>
  public interface IInitializable
    {
    /// <summary>
    /// The interface itself does not stop a second call being made.
    /// </summary>
    void Initialize();
    }
  }
