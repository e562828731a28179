/*
 * Resolves image file names against the session folder and loads each into a newly created image
 * object. It also keeps a name-to-object table with a fixed capacity. GetImage overloads call
 * CheckFileName to turn a bare name into an absolute path, check that the file exists, then call
 * Load on a fresh RallazoImageProcess or RallazoImageAcq. The out image is non-null on every
 * return path, even on failure. AddImage stores objects in the table together with the file's last
 * write time, and when the table is full it first calls MakeRoom to drop the entry with the lowest
 * access count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;



using MilaVio.Common.Context;
using MilaVio.Img;

namespace MilaVio.Common.Tools{
public class RallazoImageLibrary {

        #region "Variables"
        /// <summary>
        /// Table entry: NbAccess is the count MakeRoom compares when it evicts, and WriteAccess
        /// records the file's last write time at the moment the entry was added.
        /// </summary>
        private class RallazoImageLibraryElem 
        {
            public int NbAccess = 0;
            public object IMAGE = new object();
            public DateTime WriteAccess = DateTime.MinValue;
        }
        /// <summary>
        /// Maximum number of entries before MakeRoom evicts; it is also used as the dictionary's
        /// initial capacity.
        /// </summary>
        protected int m_bufferSize;
        
		/// <summary>
        /// Correspond Ã  la table des images chargÃ©es en mÃ©moire
        /// </summary>
		private Dictionary<string, RallazoImageLibraryElem> m_dicImages;

        #endregion

		
        #region "Constructor"

		
        /// <summary>
        /// Protected, so besides the static Instance only derived classes can create further
        /// libraries, and each of those has its own table.
        /// </summary>
        protected RallazoImageLibrary()
        {
			
            this.m_bufferSize = 10;
            m_dicImages = new Dictionary<string, RallazoImageLibraryElem>(m_bufferSize);
        }
        #endregion

        public static RallazoImageLibrary Instance = new RallazoImageLibrary();
		
        
		#region "Methodes"

        /// <summary>
        /// ContrÃ´le simplement si le nom de fichier contient un path absolu ou changer le path rÃ©pertoire si besoin
        /// </summary>
        /// <param name="p_inFileName"></param>
        /// <returns></returns>
        public bool CheckFileName(ref string p_inFileName)
        {
            if (p_inFileName.Length == 0)
            {
                return false;
            }
            // Any name without a backslash counts as relative and is placed in the current session
            // folder. For example, "a.fit" becomes the session folder plus "\a.fit".
            if (!(p_inFileName.Contains('\\')))
            {
                p_inFileName = RallazoRunningContext.Instance.Session.Folder + "\\" + p_inFileName;
            }

            // FullName turns the result into an absolute, normalized path, so later checks and
            // loads all see the same form of the name.
            FileInfo fi = new FileInfo(p_inFileName);
            p_inFileName = fi.FullName;
            return true;
        }

        public bool GetImage(string filename, out RallazoImageProcess p_outImage)
        {
			
            if (!this.CheckFileName(ref filename))
            {
                p_outImage = new RallazoImageProcess();
                return false;
            }

            FileInfo file = new FileInfo(filename);
			
            if (!file.Exists)
            {
                p_outImage = new RallazoImageProcess();
                return false;
            }
			
			p_outImage = new RallazoImageProcess();
			
			// On a load failure the method returns false, but the out image is the freshly created
			// object that Load was called on.
			if (! p_outImage.Load(file.FullName, true))
                return false;
			
			return true;
		}
		
        /// <summary>
        /// Same as the first overload, except that the order value is passed to Load in place of
        /// the fixed true.
        /// </summary>
        public bool GetImage(string filename, int order, out RallazoImageProcess p_outImage)
        {

            if (!this.CheckFileName(ref filename))
            {
                p_outImage = new RallazoImageProcess();
                return false;
            }

            FileInfo file = new FileInfo(filename);

            if (!file.Exists)
            {
                p_outImage = new RallazoImageProcess();
                return false;
            }

			p_outImage = new RallazoImageProcess();
			
            if(!p_outImage.Load(file.FullName, order))
                return false;
			
			return true;
		}

        /// <summary>
        /// Same lookup steps as the other overloads, but the result is a RallazoImageAcq.
        /// </summary>
        public bool GetImage(string p_refFileName, out RallazoImageAcq p_outImage)
        {
            if (!this.CheckFileName(ref p_refFileName))
            {
                p_outImage = new RallazoImageAcq();
                return false;
            }

            FileInfo file = new FileInfo(p_refFileName);
            if (!file.Exists)
            {
                p_outImage = new RallazoImageAcq();
                return false;
            }

            p_outImage = new RallazoImageAcq();

            if (!p_outImage.Load(file.FullName, true))
                return false;

            return true;
        }
		
		
		/// <summary>
        /// Permet dâ€™ajouter une image Ã  la bibliothÃ¨que
        /// </summary>
        /// <param name="p_inName"></param>
        /// <param name="p_inImage"></param>
        public void AddImage(string p_inName, object p_inImage)
        {
            // Replacing an existing key frees its own slot, so MakeRoom is only needed when a new
            // key is added.
            if (m_dicImages.ContainsKey(p_inName))
            {
                m_dicImages.Remove(p_inName);
            }
            else
            {
                MakeRoom(); //place créée
            }

            // The file path is the key with its first character removed. If that file doesn't
            // exist, nothing is stored, and an entry removed above for the same key stays removed.
            FileInfo fileInfo = new FileInfo(p_inName.Substring(1));
            if (!fileInfo.Exists)
                return;

            RallazoImageLibraryElem elem = new RallazoImageLibraryElem()
            {
            IMAGE = p_inImage,
            NbAccess = 1,
            WriteAccess = fileInfo.LastWriteTime
            };

            m_dicImages.Add(p_inName, elem);
        }
		
        /// <summary>
        /// Permet de supprimer un Ã©lÃ©ment en cas de dÃ©passement de capacitÃ© dans le buffer
        /// </summary>
        private void MakeRoom()
        {
            // Runs only when the table is at or above capacity and removes at most one entry.
            if (m_dicImages.Count >= m_bufferSize)
            {
                int nbAccess = Int32.MaxValue;
                string nameItemNbAccess = "";

                foreach (string key in m_dicImages.Keys)
                {
                    // The strict less-than means that, among entries with equal counts, the first
                    // key met while enumerating is the one removed.
                    if (m_dicImages[key].NbAccess < nbAccess)
                    {
                        nbAccess = m_dicImages[key].NbAccess;
                        nameItemNbAccess = key;
                    }
                }
                if (nameItemNbAccess.Length > 0)
                    m_dicImages.Remove(nameItemNbAccess);
            }
        }
        #endregion


    }

}
