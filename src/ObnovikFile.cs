/*
 * Holds one manifest entry: its base URL, file name and declared size. The download address is the
 * URL followed by the name.
 */
using System;

namespace BellaRia
{
    public class ObnovikFile
    {
        private readonly String _url;
        private readonly String _name;
        private readonly long _size;

        public ObnovikFile(String url, String name, long size)
        {
            _url = url;
            _name = name;
            _size = size;
        }

        public string GetUrl()
        {
            return _url;
        }

        public string GetName()
        {
            return _name;
        }

        public long GetSize()
        {
            return _size;
        }
    }
}
