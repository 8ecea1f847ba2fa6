// Stand-in for MessagePack-CSharp's Unity extension MessagePack.Unity.UnityResolver: no Unity type is serialized by the
// game, so it answers what MessagePack's StandardResolver answers. See README.md.
namespace MessagePack.Unity
{
    public class UnityResolver : IFormatterResolver
    {
        public static readonly IFormatterResolver Instance = new UnityResolver();

        UnityResolver()
        {
        }

        public MessagePack.Formatters.IMessagePackFormatter<T> GetFormatter<T>()
        {
            return MessagePack.Resolvers.StandardResolver.Instance.GetFormatter<T>();
        }
    }
}
