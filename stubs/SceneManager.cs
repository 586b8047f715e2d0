// A plain stand-in for the game engine's scene loading. Scene files are not written: the host
// registers each scene, at its build index, as code that builds its objects.
using System;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    public int buildIndex;
}

public static class SceneManager
{
    public static Action[] scenes;
    static int active;

    public static Scene GetActiveScene() => new Scene { buildIndex = active };

    // Drops every object of the current scene and builds the registered one.
    public static void LoadScene(int sceneBuildIndex)
    {
        active = sceneBuildIndex;
        Engine.Build(scenes[sceneBuildIndex]);
    }
}
