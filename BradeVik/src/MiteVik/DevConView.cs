using UnityEngine;

namespace MiteVik
{
    /// <summary>
    /// The developer console's window: while it is open the typed text gathers into a line, and
    /// Return runs the line through DevCon. It lives on its own object that survives scene loads.
    /// </summary>
    public class DevConView : MonoBehaviour
    {
        private static DevConView instance;

        public static DevConView Instance
        {
            get
            {
                if (instance == null)
                {
                    var gameObject = new GameObject("DevConView");
                    DontDestroyOnLoad(gameObject);
                    instance = gameObject.AddComponent<DevConView>();
                }
                return instance;
            }
        }

        public bool IsOpen { get; private set; }

        private string line = "";

        public static void Toggle()
        {
            Instance.IsOpen = !Instance.IsOpen;
            Instance.line = "";
        }

        void Update()
        {
            if (!IsOpen)
            {
                return;
            }

            foreach (char c in Input.inputString)
            {
                if (c == '\b')
                {
                    if (line.Length > 0)
                    {
                        line = line.Substring(0, line.Length - 1);
                    }
                }
                else if (c == '\n' || c == '\r')
                {
                    DevCon.Instance.Execute(line);
                    line = "";
                }
                else if (c != '`')
                {
                    line += c;
                }
            }
        }
    }
}
