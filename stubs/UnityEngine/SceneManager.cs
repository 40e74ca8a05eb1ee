// Stand-in for Unity's SceneManager: loading by build index goes through Application.LoadLevel.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(int sceneBuildIndex) { Application.LoadLevel(sceneBuildIndex); }
	}
}
