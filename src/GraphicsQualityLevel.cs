/// <summary>
/// Graphics quality; the value is the quality settings and post-process volume index.
/// </summary>
public enum GraphicsQualityLevel {
    Low,
    Medium,
    High
}
