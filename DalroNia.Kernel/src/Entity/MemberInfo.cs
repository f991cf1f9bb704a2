/*
 * Holds one member's profile as plain string fields and hands most of them back HTML/text-encoded
 * through Text.TextEncode on every read, while setters store values exactly as given. Encoding
 * therefore happens at read time, not on assignment. Birth date parts and nationality are plain
 * public fields with no encoding. ToString turns the whole instance into XML through
 * Serializer.ObjectToXml.
 */
using DalroNia.Provider;

namespace DalroNia.Kernel.Entity
{
	public class MemberInfo
	{
        #region Field

        /// <summary>
        /// Backing fields hold the raw assigned text; nothing here trims, validates or encodes
        /// them, so they may be null.
        /// </summary>
        private string _nickname;
        private string _taobao;
        private string _address;
        private string _telephone;
        private string _cellphone;
        private string _msn;
        private string _qq;
        private string _yahoo;
        private string _gtalk;
        private string _homepage;
        private string _rank;
        private string _province;
        private string _city;
        private string _income;
        private string _marriage;
        private string _work;
        private string _occupation;
        private string _star;
        private string _blood;
        private string _education;
        private string _idtype;
        private string _idnumber;
        private string _alipay;
        private string _postcode;

        #endregion

        #region Properties

        /// <summary>
        /// Every read re-encodes the stored value, so a value read and assigned back is stored in
        /// its encoded form and goes through the encoder again on the next read.
        /// </summary>
        public string NickName
        {
            get { return Text.TextEncode(_nickname); }
            set { _nickname = value; }
        }

        public string Rank
        {
            get { return Text.TextEncode(_rank); }
            set { _rank = value; }
        }

        public string Province
        {
            get { return Text.TextEncode(_province); }
            set { _province = value; }
        }

        public string City
        {
            get { return Text.TextEncode(_city); }
            set { _city = value; }
        }

        public string Income
        {
            get { return Text.TextEncode(_income); }
            set { _income = value; }
        }

        public string Marriage
        {
            get { return Text.TextEncode(_marriage); }
            set { _marriage = value; }
        }

        public string Work
        {
            get { return Text.TextEncode(_work); }
            set { _work = value; }
        }

        public string Occupation
        {
            get { return Text.TextEncode(_occupation); }
            set { _occupation = value; }
        }

        public string Star
        {
            get { return Text.TextEncode(_star); }
            set { _star = value; }
        }

        public string Blood
        {
            get { return Text.TextEncode(_blood); }
            set { _blood = value; }
        }

        public string Education
        {
            get { return Text.TextEncode(_education); }
            set { _education = value; }
        }

        public string IdType
        {
            get { return Text.TextEncode(_idtype); }
            set { _idtype = value; }
        }

        public string IdNumber
        {
            get { return Text.TextEncode(_idnumber); }
            set { _idnumber = value; }
        }

        public string Taobao
        {
            get { return Text.TextEncode(_taobao); }
            set { _taobao = value; }
        }

        public string Alipay
        {
            get { return Text.TextEncode(_alipay); }
            set { _alipay = value; }
        }

        /// <summary>
        /// Unlike most other properties, Msn and QQ return the stored value unchanged, so callers
        /// that write these into markup get the raw text.
        /// </summary>
        public string Msn
        {
            get { return _msn; }
            set { _msn = value; }
        }

        public string QQ
        {
            get { return _qq; }
            set { _qq = value; }
        }

        public string Yahoo
        {
            get { return Text.TextEncode(_yahoo); }
            set { _yahoo = value; }
        }

        public string GTalk
        {
            get { return Text.TextEncode(_gtalk); }
            set { _gtalk = value; }
        }

        public string Address
        {
            get { return Text.TextEncode(_address); }
            set { _address = value; }
        }

        public string Telephone
        {
            get { return Text.TextEncode(_telephone); }
            set { _telephone = value; }
        }

        public string Cellphone
        {
            get { return Text.TextEncode(_cellphone); }
            set { _cellphone = value; }
        }

        public string Postcode
        {
            get { return Text.TextEncode(_postcode); }
            set { _postcode = value; }
        }

        public string Homepage
        {
            get { return Text.TextEncode(_homepage); }
            set { _homepage = value; }
        }

        /// <summary>
        /// Year, Month and Day are separate unvalidated strings; nothing here checks that they form
        /// a real date.
        /// </summary>
        public string Year;
        public string Month;
        public string Day;

        /// <summary>
        /// Starts with a fixed non-null value, so a new instance reports a nationality even if none
        /// is ever assigned.
        /// </summary>
        public string Nationality = "中国";

        #endregion

        /// <summary>
        /// The result depends entirely on what Serializer.ObjectToXml includes for this type.
        /// </summary>
        public override string ToString()
        {

            return Serializer.ObjectToXml(this);
        }
	}
}
