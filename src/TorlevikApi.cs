using System;

namespace TorlevikApi
{
    public static class Api
    {
        public static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>Retourne NULL si le fichier ne peut être lu ; "&lt;" en tête désigne le dossier de l'application</summary>
        public static string FileToStr(string path)
        {
            try
            {
                if (path.StartsWith("<"))
                    path = AppDomain.CurrentDomain.BaseDirectory + path.Substring(1);
                return System.IO.File.ReadAllText(path.Replace('\\', System.IO.Path.DirectorySeparatorChar));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
