// Stand-in for the outside web servers (2ch-style boards, Shitaraba, the P2P lobby, Twitter, the account
// server), reached through the proxy setting. Written in the providers work.
namespace Ixrodor.Stubs
{
	static class StubServer
	{
		static void Main(string[] args)
		{
		}
	}
}
