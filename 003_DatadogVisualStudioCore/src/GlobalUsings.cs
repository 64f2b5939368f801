// Core's view models and services log through Microsoft.Extensions.Logging; the extension's own
// Services.ILogger is meant only where a file names it from inside its namespace.
global using ILogger = Microsoft.Extensions.Logging.ILogger;
