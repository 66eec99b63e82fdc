/*
 * Sends log entries into a SQLite table named Logs, one row per entry. AddSqLiteLogger adds level
 * filter rules from the configuration and registers one provider built from the DbPath setting.
 * The provider creates the table when it is built. Every logger it hands out writes through the
 * provider's Execute, which opens a fresh connection for each statement under a lock that all
 * those loggers share.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MJ.Logger.SqLite;

public static class SqLiteLoggerExtensions
{
    /// <summary>
    /// 按配置的LogLevel过滤, 日志写入配置DbPath指定的SQLite数据库
    /// </summary>
    public static ILoggingBuilder AddSqLiteLogger(this ILoggingBuilder builder, IConfiguration configuration)
    {
        // IsEnabled below rejects only LogLevel.None, so dropping entries below a configured level
        // relies on these filter rules.
        builder.AddConfiguration(configuration);
        // The factory runs when the service provider first resolves the logger providers, so the
        // database file and table are created then, not at registration.
        builder.Services.AddSingleton<ILoggerProvider>(_ => new SqLiteLoggerProvider(configuration["DbPath"]!));
        return builder;
    }
}

internal sealed class SqLiteLoggerProvider : ILoggerProvider
{
    private readonly string connectionString;
    private readonly object locker = new();

    public SqLiteLoggerProvider(string dbPath)
    {
        // A relative DbPath is resolved against the current directory at construction, so later
        // directory changes do not move the log.
        connectionString = new SqliteConnectionStringBuilder { DataSource = Path.GetFullPath(dbPath) }.ToString();
        Execute("CREATE TABLE IF NOT EXISTS Logs (Time TEXT, Level TEXT, Category TEXT, Message TEXT, Exception TEXT)");
    }

    public ILogger CreateLogger(string categoryName) => new SqLiteLogger(this, categoryName);

    internal void Execute(string sql, params object?[] values)
    {
        // The lock serializes writes from every logger of this provider. Each call opens and
        // disposes its own connection, so no connection is shared between threads.
        lock (locker)
        {
            using var connection = new SqliteConnection(connectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < values.Length; i++)
            {
                // Parameters are named by position, $p0, $p1 and so on, to match the INSERT
                // placeholders. A null value, such as a missing exception, is stored as SQL NULL.
                command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
            }
            command.ExecuteNonQuery();
        }
    }

    public void Dispose()
    {
    }
}

internal sealed class SqLiteLogger : ILogger
{
    private readonly SqLiteLoggerProvider provider;
    private readonly string category;

    public SqLiteLogger(SqLiteLoggerProvider provider, string category)
    {
        this.provider = provider;
        this.category = category;
    }

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel)) { return; }
        // Time is local time as text with milliseconds. Exception holds the full ToString of the
        // exception, or NULL when there is none.
        provider.Execute("INSERT INTO Logs VALUES ($p0, $p1, $p2, $p3, $p4)",
            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), logLevel.ToString(), category, formatter(state, exception), exception?.ToString());
    }
}
