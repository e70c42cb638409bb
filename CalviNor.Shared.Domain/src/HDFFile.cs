/*
 * Stores the database record of one file on disk, which is unique by Path, together with its
 * datasets, data groups and mapping element names. AddHDFDataSet and RemoveHDFDataSet keep the
 * dataset list and ParameterInFile in step. Adding a dataset also sets its back-reference to this
 * file. Removing one drops its parameter once no remaining dataset uses it. StartInstant,
 * FinalInstant, Instants and NumberOfInstants are computed from the datasets on every read.
 * Equality compares IDs once the record has a non-zero ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Mapping.Attributes;
using System.Runtime.Serialization;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Representação de um ficheiro HDF5.
    /// </summary>
    [Class(DynamicUpdate=true), DataContractAttribute]
    public class HDFFile
    {
        private long iD;
        protected string path; // caminho para o ficheiro no disco

        /// <summary>
        /// Identificador na Base de Dados.
        /// </summary>
        [Id(Name = "ID"), Generator(1, Class = "native"), DataMemberAttribute]
        public virtual long ID
        {
            get { return this.iD; }
            set { this.iD = value; }
        }
        
        /// <summary>
        /// Caminho para o ficheiro no disco.
        /// </summary>
        [Property(Unique = true), DataMemberAttribute]
        public virtual string Path
        {
            get { return this.path; }
            set { this.path = value; }
        }

        /// <summary>
        /// DataSets que pertencem a este ficheiro.
        /// </summary>
        [Bag(Name = "HDFDataSets", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "HDFFILE_ID")]
        [OneToMany(2, ClassType = typeof(HDFDataSet))]
        public virtual IList<HDFDataSet> HDFDataSets
        {
            get { return this.hDFDataSets; }
            set { this.hDFDataSets = value; }
        }
        /// <summary>
        /// Initialised here so that new objects can be queried and added to at once. The bag is
        /// mapped Inverse, so the HDFFILE_ID column follows each dataset's HDFFile reference, which
        /// AddHDFDataSet sets.
        /// </summary>
        protected IList<HDFDataSet> hDFDataSets = new List<HDFDataSet>();


        /// <summary>
        /// Changed only through AddHDFDataSet and RemoveHDFDataSet. Add checks Contains first, so a
        /// parameter is listed once, as judged by Parameter's Equals.
        /// </summary>
        private IList<Parameter> parameterInFile = new List<Parameter>(); // lista com os tipos de parametros do ficheiro

        public virtual IList<Parameter> ParameterInFile
        {
            get { return this.parameterInFile; }
            set { this.parameterInFile = value; }
        }

        private IList<Parameter> vectorParameterInFile = new List<Parameter>(); // lista de datasets (vector)
        public virtual IList<Parameter> VectorParameterInFile
        {
            get { return this.vectorParameterInFile; }
            set { this.vectorParameterInFile = value; }
        }
        private IList<string> mappingElements = new List<string>();

        /// <summary>
        /// Nome dos elementos de modelação pertencentes à Criação de Malha (por exemplo CMALHA.AH-BH-X-POL_R9400001).
        /// </summary>
        [DataMemberAttribute]
        public virtual IList<string> MappingElements
        {
            get { return this.mappingElements; }
            set { this.mappingElements = value; }
        }

        /// <summary>
        /// Returns a new list on each read, so adding to it leaves MappingElements unchanged. The
        /// match is case-sensitive. For example, "X-2D-Y" and "Basin1" are dropped, while "basin1"
        /// is kept.
        /// </summary>
        public virtual IList<string> MappingElements3D
        {
            get { return this.MappingElements.Where(s => !s.Contains("Basin") && !s.Contains("2D")).ToList(); }
        }

        /// <summary>
        /// Uses every dataset, whatever its parameter. With no datasets, FirstOrDefault returns
        /// default(DateTime), which is DateTime.MinValue. FinalInstant behaves the same way.
        /// </summary>
        public virtual DateTime StartInstant
        {
            get { return this.hDFDataSets.OrderBy(obj => obj.DataSetInstant).Select(obj => obj.DataSetInstant).FirstOrDefault(); }
        }
        public virtual DateTime FinalInstant
        {
            get { return this.hDFDataSets.OrderByDescending(obj => obj.DataSetInstant).Select(obj => obj.DataSetInstant).FirstOrDefault(); }
        }
        /// <summary>
        /// Rebuilds the whole Instants list on each call.
        /// </summary>
        public virtual int NumberOfInstants
        {
            get { return this.Instants.Count; }
        }
        public virtual IList<DateTime> Instants
        {
            get { 
                if (this.hDFDataSets.Any())
                {
                    // The reference parameter is simply the first dataset in list order. Names are
                    // compared exactly. For example, datasets temp@t2, temp@t1 and salinity@t1
                    // give [t1, t2]. Repeated instants are kept.
                    Parameter parameterFirstDataSet = this.hDFDataSets[0].Parameter;
                    return this.hDFDataSets.Where(obj => obj.Parameter.Name == parameterFirstDataSet.Name)
                                           .OrderBy(obj => obj.DataSetInstant)
                                           .Select(obj => obj.DataSetInstant)
                                           .ToList(); 
                }
                return new List<DateTime>();
            }
        }

        public virtual IList<HDFDataGroup> HdfDataGroups { get; set; }

        /// <summary>
        /// Only HdfDataGroups needs setting here, because the other collections use field
        /// initialisers.
        /// </summary>
        public HDFFile()
        {
            this.HdfDataGroups = new List<HDFDataGroup>();
        }

        public virtual void AddHDFDataSet(HDFDataSet NewHDFDataSet)
        {
            // Sets the owning side of the inverse mapping. Without it the dataset would not be
            // linked to this file when saved.
            NewHDFDataSet.HDFFile = this;
            this.hDFDataSets.Add(NewHDFDataSet);  
            if(!this.parameterInFile.Contains(NewHDFDataSet.Parameter))
                this.parameterInFile.Add(NewHDFDataSet.Parameter);
        }

        public virtual void RemoveHDFDataSet(HDFDataSet HDFDataSet)
        {
            // The dataset's HDFFile reference is left as it is. When saved, the all-delete-orphan
            // cascade applies to datasets removed from the bag.
            this.hDFDataSets.Remove(HDFDataSet);

            //Remover o parameter se já não existir noutros datasets
            bool exist = false;
            foreach (var o in this.hDFDataSets)
            {
                // This check uses the == operator on Parameter, whereas AddHDFDataSet checks with
                // Contains.
                if (o.Parameter == HDFDataSet.Parameter)
                {
                    exist = true;
                    break;
                }
            }
            if (exist==false)
                this.parameterInFile.Remove(HDFDataSet.Parameter);
        }

        public virtual void AddHDFDataGroup(HDFDataGroup newGroup)
        {
            this.HdfDataGroups.Add(newGroup);
            newGroup.HdfFile = this;
        }

        /// <summary>
        /// Compares names case-insensitively through ToLower, unlike Instants. Returns a new list,
        /// which is empty when nothing matches.
        /// </summary>
        public virtual IList<HDFDataSet> GetDataSetByParameter(Parameter param)
        {
            IList<HDFDataSet> newList = new List<HDFDataSet>();
            foreach (var o in this.hDFDataSets)
            {
                if (o.Parameter.Name.ToLower() == param.Name.ToLower())
                    newList.Add(o);
            }
            return newList;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // A non-zero ID means the record is persisted, so two instances with the same ID are
            // equal. A transient instance falls back to reference equality.
            if (this.ID != 0)
                return obj is HDFFile && ((HDFFile)obj).ID == this.ID;
            else
                return base.Equals(obj);
        }

    }
}
