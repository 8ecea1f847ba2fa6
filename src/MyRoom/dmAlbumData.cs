/*
 * Builds and holds the album tree. Nodes are a bare root (no data or tab) that wraps several tabs
 * or events, a tab node (tab only), or a quest node (data set) that is a group or a single quest.
 * The factories walk the quest data set recursively, then Strip prunes each branch that holds no
 * single quest in the permit set and turns empty child lists into null, so a null children value
 * marks a leaf. Title, caption and confirm text are computed on each read from data or tab.
 */
using System.Collections.Generic;
using System.Linq;

namespace MyRoom {
    public class dmAlbumData {
        public dmAlbumData parent {
            get { return parent_; }
        }

        public IEnumerable<dmAlbumData> children {
            get { return children_; }
        }

        public dmQuestBaseData data {
            get { return data_; }
        }

        public dmQuestTab tab {
            get { return tab_; }
        }

        public string title {
            get { return GetTitle(); }
        }

        public string caption {
            get { return GetCaption(); }
        }

        public string confirmDialogText {
            get { return GetConfirmText(); }
        }

        public bool canClick {
            get { return GetCanClick(); }
        }

        /// <summary>
        /// Used only to order event subtrees in CreateEventStory; it is copied from the event list
        /// item.
        /// </summary>
        public int minNo { get; set; }

        dmAlbumData parent_;

        List<dmAlbumData> children_;

        dmQuestBaseData data_;

        dmQuestTab tab_;

        /// <summary>
        /// Depth-first, pre-order search that returns the first node whose quest number matches;
        /// root and tab nodes have no data and never match.
        /// </summary>
        public dmAlbumData Find(int questno)
        {
            if (data != null && data.no == questno) {
                return this;
            }
            if (children_ != null) {
                foreach (var item in children_) {
                    var target = item.Find(questno);
                    if (target != null) {
                        return target;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Root, tab and group nodes can always be clicked; a single quest can be clicked only if
        /// it has a before or after scenario id.
        /// </summary>
        private bool GetCanClick()
        {
            if (data == null || data.kind == dmQuestBaseData.Kind.Group) {
                return true;
            }
            return data.data.beforeScenarioId != null || data.data.afterScenarioId != null;
        }

        private string GetTitle()
        {
            if (data != null) {
                return data.name;
            }
            return tab.title;
        }

        /// <summary>
        /// Tab nodes borrow the caption of the tab's first child and give an empty string when the
        /// tab has no children.
        /// </summary>
        private string GetCaption()
        {
            if (data != null) {
                return data.caption;
            }
            return tab.childData.Count <= 0 ? string.Empty : tab.childData[0].caption;
        }

        /// <summary>
        /// Reads data.name, so it is meant for quest nodes; the event branch uses the tab title as
        /// the heading.
        /// </summary>
        private string GetConfirmText()
        {
            switch (tab.genre) {
                case dmQuestData.Genre.MainStory:
                    return $"メインストーリー\n{data.name}\nを再生しますか？";
                case dmQuestData.Genre.SideStory:
                    return $"サイドストーリー\n{data.name}\nを再生しますか？";
                default:
                    return $"{tab.title}\n{data.name}\nを再生しますか？";
            }
        }

        public static dmAlbumData CreateMainStory(HashSet<int> permitList)
        {
            return CreateByGenre(dmQuestData.Genre.MainStory, permitList);
        }

        public static dmAlbumData CreateSideStory(HashSet<int> permitList)
        {
            return CreateByGenre(dmQuestData.Genre.SideStory, permitList);
        } 
        
        /// <summary>
        /// Builds a bare root whose children are event subtrees, each rooted at the event's top
        /// quest with that event's tab and with this root as parent. If none survives stripping, a
        /// fresh node with null children is returned. Children are ordered by ascending minNo, e.g.
        /// 120, 40, 300 becomes 40, 120, 300.
        /// </summary>
        public static dmAlbumData CreateEventStory(HashSet<int> permitList)
        {
            var data = new dmAlbumData();
            data.parent_ = null;
            data.data_ = null;
            data.children_ = new List<dmAlbumData>();
            data.tab_ = null;

            dmAlbumData temp = null;
            var list = dmQuestDataSet.Instance.CreateEventListForAlbum();
            foreach (var item in list) {
                temp = Create(data, item.tab, item.top, permitList);
                if (temp != null) {
                    temp.minNo = item.minNo;
                    data.children_.Add(temp);
                }
            }
            if (data.children_.Count == 0) {
                return new dmAlbumData();
            }
            data.children_.Sort((a, b) => a.minNo - b.minNo);
            return data;
        }

        /// <summary>
        /// With zero surviving tabs it returns an empty node, with one it returns that tab node
        /// itself as the root, and with more it wraps them in a bare root. The wrapped tab nodes
        /// keep a null parent.
        /// </summary>
        private static dmAlbumData CreateByGenre(dmQuestData.Genre genre, HashSet<int> permitList)
        {
            var list = new List<dmAlbumData>();

            foreach (var tab in dmQuestDataSet.Instance.tabs) {
                if (tab.genre == genre) {
                    var data = Create(tab, permitList);
                    if (data != null) {
                        list.Add(data);
                    }
                }
            }

            if (list.Count == 0) {
                return new dmAlbumData();
            }
            else if (list.Count == 1) {
                return list[0];
            }

            var top = new dmAlbumData();
            top.children_ = list;
            return top;
        }

        /// <summary>
        /// Builds a tab node from the tab's child data and returns null when nothing in it is
        /// permitted.
        /// </summary>
        private static dmAlbumData Create(dmQuestTab tab, HashSet<int> permitList)
        {
            var data = new dmAlbumData();
            data.parent_ = null;
            data.data_ = null;
            data.tab_ = tab;
            data.children_ = new List<dmAlbumData>();

            foreach (var item in tab.childData) {
                var temp = Create(data, tab, item, permitList);
                if (temp != null) {
                    data.children_.Add(temp);
                }
            }

            if (data.Strip(permitList)) {
                return null;
            }

            return data;
        }

        /// <summary>
        /// Builds a quest node and recurses into the children of a group, so each subtree is
        /// stripped bottom-up before its parent sees it.
        /// </summary>
        private static dmAlbumData Create(dmAlbumData parent, dmQuestTab tab, dmQuestBaseData data, HashSet<int> permitList)
        {
            var album = new dmAlbumData();
            album.parent_ = parent;
            album.data_ = data;
            album.tab_ = tab;
            album.children_ = new List<dmAlbumData>();

            if (data.kind == dmQuestBaseData.Kind.Group) {
                foreach (var child in data.group.childData) {
                    var temp = Create(album, tab, child, permitList);
                    if (temp != null) {
                        album.children_.Add(temp);
                    }
                }
            }

            if (album.Strip(permitList)) {
                return null;
            }
            return album;
        }

        /// <summary>
        /// Returns true when the node should be removed. Children are checked in reverse so that
        /// RemoveAt does not shift indices still to be visited. A node is kept if any child
        /// survives or if it is a single quest listed in permitList; e.g. a group with singles 101
        /// and 102 and a permit set of {102} keeps only 102, and 102's child list becomes null.
        /// </summary>
        private bool Strip(HashSet<int> permitList)
        {
            // Without a permit list every node is pruned.
            if (permitList == null) {
                children_.Clear();
                children_ = null;
                return true;
            }

            var strip = true;

            if (children_ != null) {
                for (var i = children_.Count - 1; i >= 0; i--) {
                    if (children_[i].Strip(permitList)) {
                        children_.RemoveAt(i);
                    }
                }
                if (children_.Count > 0) {
                    strip = false;
                }
                else {
                    children_ = null;
                }
            }
            if (data != null && data.kind == dmQuestBaseData.Kind.Single && permitList.Contains(data.data.no)) {
                strip = false;
            } 
            
            return strip;
        }
    }

}
