using System;
public sealed class ConversionRequest {
    private readonly string inputPath;
    private readonly string outputPath;
    private readonly System.TimeSpan timeout;
    private readonly System.Nullable<ObroTra.Conversions.Engines.EngineChoice> engine;
    private readonly string tag;
    public ConversionRequest(string inputPath, string outputPath, System.TimeSpan timeout, System.Nullable<ObroTra.Conversions.Engines.EngineChoice> engine, string tag) {
        this.inputPath = inputPath;
        this.outputPath = outputPath;
        this.timeout = timeout;
        this.engine = engine;
        this.tag = tag;
    }
    public string InputPath() {
        return inputPath;
    }
    public string OutputPath() {
        return outputPath;
    }
    public System.TimeSpan Timeout() {
        return timeout;
    }
    public System.Nullable<ObroTra.Conversions.Engines.EngineChoice> Engine() {
        return engine;
    }
    public string Tag() {
        return tag;
    }
}
