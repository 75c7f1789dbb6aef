using System.Text.Json;
using LantaVia.ApiService.NetworkModels;
using SQLite;

namespace LantaVia.Factory;

/// <summary>
/// Opens the local database once, under the app data folder, and drops it on logout.
/// </summary>
public class DatabaseFactory
{
    private LocalDatabase instance;
    private Task closing = Task.CompletedTask;

    public async Task<LocalDatabase> GetDatabaseInstance()
    {
        if (instance == null)
        {
            // The pool hands out the same connection for the path until the earlier close has run.
            await closing;
            var connection = new SQLiteAsyncConnection(Path.Combine(FileSystem.Current.AppDataDirectory, "lantavia.db3"));
            await connection.CreateTableAsync<UserInfoRecord>();
            instance = new LocalDatabase(connection);
        }

        return instance;
    }

    public void DeleteInstance()
    {
        if (instance != null)
        {
            closing = instance.Connection.CloseAsync();
        }

        instance = null;
    }
}

public class LocalDatabase(SQLiteAsyncConnection connection)
{
    public SQLiteAsyncConnection Connection => connection;

    /// <summary>
    /// Keeps one user: the info is stored whole as JSON in row 1.
    /// </summary>
    public async Task<bool> SavePersonalInfoAsync(UserInfo userInfo)
    {
        return await connection.InsertOrReplaceAsync(new UserInfoRecord { Id = 1, Json = JsonSerializer.Serialize(userInfo) }) == 1;
    }

    public async Task<UserInfo> GetUserInfoAsync()
    {
        var record = await connection.FindAsync<UserInfoRecord>(1);
        return record == null ? null : JsonSerializer.Deserialize<UserInfo>(record.Json);
    }

    public Task DeleteUserInfoAsync() => connection.DeleteAllAsync<UserInfoRecord>();
}

[Table("user_info")]
public class UserInfoRecord
{
    [PrimaryKey]
    public int Id { get; set; }

    public string Json { get; set; }
}
