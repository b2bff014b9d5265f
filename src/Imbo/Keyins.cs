/*
 * Static key-in handlers that forward the argument text to the add-in instance.
 */
namespace Imbo
{
    public class Keyins
    {
        public static void Import(string unparsed)
        {
            Imbo.Instance.Import(unparsed);
        }

        public static void Verzia(string unparsed)
        {
            Imbo.Instance.UkazVerziu(unparsed);
        }

    }
}
