/*
 * Plain data holder for an optional Guid identifier and an integer order status.
 */
using System;

namespace Calneria.Local
{
    public class MemberSale
    {
        /// <summary>
        /// Stays null until assigned, since the constructor sets nothing.
        /// </summary>
        public Guid? id { get; set; }
        public int orderStatus { get; set; }

        public MemberSale()
        {

        }
    }
}
