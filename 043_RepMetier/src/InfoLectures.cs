using System.Collections.Generic;

namespace RepMetier
{
    /// <summary>
    /// InfoLecture par alias, also reached by position in the order they were added (so a loop
    /// by index sees those added while it runs).
    /// </summary>
    public class InfoLectures
    {
        private readonly List<InfoLecture> _List = new List<InfoLecture>();
        private readonly Dictionary<string, InfoLecture> _Dic = new Dictionary<string, InfoLecture>();

        public int Count
        {
            get { return _List.Count; }
        }

        public InfoLecture this[int Index]
        {
            get { return _List[Index]; }
        }

        public InfoLecture this[string Alias]
        {
            get { return _Dic[Alias]; }
        }

        public bool ContainsKey(string Alias)
        {
            return _Dic.ContainsKey(Alias);
        }

        public void Add(string Alias, InfoLecture InfoLecture)
        {
            _Dic.Add(Alias, InfoLecture);
            _List.Add(InfoLecture);
        }

        public void Clear()
        {
            _Dic.Clear();
            _List.Clear();
        }
    }
}
