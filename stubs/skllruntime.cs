// Stand-in for the licence library skllruntime, which can't be had here. It always refuses, so IMBO
// stays in trial mode.
namespace skllruntime
{
    public class Licence
    {
        public Licence(string product, string fileName) { }

        public bool Validate(string licenceFile) => false;
    }
}
