// Stand-in for the content and sign-in server's database: users from users.json, videos and lessons in memory, files in a temp folder.
using System.Security.Cryptography;
using System.Text.Json;

namespace ContentServer;

public class UserRec
{
    public long Id { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Role { get; set; }
    public string FullName => $"{FirstName} {LastName}";
}

public class VideoRec
{
    public long Id, OwnerId;
    public string Title, Visibility, FilePath;
    public long? CopyOfId;
    public string CopyOfTitle;
}

public class LessonRec
{
    public long Id, OwnerId;
    public string Title, Visibility = "personal", SharingCode, ZipPath;
    public List<long> VideoFiles = [];
}

public class Store
{
    public readonly object Lock = new();
    public readonly List<UserRec> Users;
    public readonly List<VideoRec> Videos = [];
    public readonly List<LessonRec> Lessons = [];
    public readonly string Root = Directory.CreateTempSubdirectory("content-server-").FullName;
    long nextId = 1;

    public Store(string usersFile, JsonSerializerOptions json)
    {
        var options = new JsonSerializerOptions(json) { ReadCommentHandling = JsonCommentHandling.Skip };
        Users = JsonSerializer.Deserialize<List<UserRec>>(File.ReadAllText(usersFile), options);
        Directory.CreateDirectory(Path.Combine(Root, "videos"));
        Directory.CreateDirectory(Path.Combine(Root, "lessons"));
    }

    public long NextId() => nextId++;

    /// <summary>Stores a video file under a name unique to this id, so the download's file name is unique too.</summary>
    public VideoRec AddVideo(long ownerId, string title, string visibility, string fileName, Action<string> write)
    {
        var id = NextId();
        var name = $"{id}_{string.Concat(Path.GetFileName(fileName).Select(c => char.IsLetterOrDigit(c) || c is '.' or '-' or '_' ? c : '_'))}";
        var path = Path.Combine(Root, "videos", name);
        write(path);
        var video = new VideoRec { Id = id, OwnerId = ownerId, Title = title, Visibility = visibility, FilePath = path };
        Videos.Add(video);
        return video;
    }

    public string LessonZipPath(long lessonId) => Path.Combine(Root, "lessons", $"lesson_{lessonId}.zip");

    public string NewSharingCode()
    {
        const string alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        string code;
        do code = RandomNumberGenerator.GetString(alphabet, 8);
        while (Lessons.Any(l => l.SharingCode == code));
        return code;
    }
}
