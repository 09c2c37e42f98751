/*
 * Turns a JSON description of resources into a ResourceSchema tree, and that tree into URI
 * templates. JsonToResourceSchema reads an object's resources, name, isCollection and operations
 * properties. It recurses for each child resource and calls GetOperation for each operation, which
 * accepts either a bare name string or an object with name, parameters, output formats and
 * postOnly. SchemaToURIs walks the finished tree depth-first, adding templates for each resource,
 * collection item, operation and operation query string to a UriTemplateTable, all mapped to the
 * value "root". ResourceSchema offers case-insensitive recursive lookups of resources and
 * operations by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.REST.SOE
{
    class SchemaUtil
    {        
        /// <summary>
        /// This method generate a UriTemplateTable based on a ResourceSchema.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="schema"></param>
        /// <param name="rootTable"></param>
        public static void SchemaToURIs(String root, ResourceSchema schema, ref System.UriTemplateTable rootTable)
        {
            String currentUri = new StringBuilder(root).Append("/").Append(schema.Name).ToString();

            // Construct URI to the resource, e.g. http://host:port/root/resource
            rootTable.KeyValuePairs.Add(new KeyValuePair<UriTemplate, object>(new UriTemplate(currentUri), "root"));

            String itemUri;
            // If the resource is a collection, e.g., a "Layers" resource
            // construct URI to each particular layer, e.g. http://host:port/root/Layers/{LayerID}
            if (schema.IsCollection)
            {
                // The variable name is the resource name plus "ID", e.g. {LayersID}; operations
                // and children of a collection hang off this item segment.
                itemUri = new StringBuilder(currentUri).Append("/{" + schema.Name + "ID}").ToString();
                rootTable.KeyValuePairs.Add(new KeyValuePair<UriTemplate, object>(new UriTemplate(itemUri), "root"));
            }
            else
            {
                // A non-collection resource puts its operations and children directly under its
                // own URI.
                itemUri = currentUri;
            }

            // For each operation of the resource, e.g. find of a Layer resource
            foreach (Operation op in schema.Operations)
            {
                // construct URI to the operation, e.g. http://host:port/Layers/0/find
                // and construct a URI template having all parameters of the operations,
                // e.g., http://host:port/Layers/0/find?searchText={searchTextValue}&layers={layersValue}
                String emptyTemplate = new StringBuilder(itemUri).Append("/").Append(op.OperationName).ToString();
                StringBuilder templateBuilder = new StringBuilder(itemUri).Append("/").Append(op.OperationName).Append("?");
                bool first = true;
                // A null or empty parameter list yields only the bare operation template, with no
                // query-string variant.
                bool hasParameters = op.Parameters != null && op.Parameters.Count > 0;

                if (hasParameters)
                {
                    foreach (String param in op.Parameters)
                    {
                        if (!first)
                        {
                            templateBuilder = templateBuilder.Append("&");
                        }
                        else
                        {
                            first = false;
                        }

                        // Each parameter becomes name={namevalue}, joined by "&", e.g. "f" added
                        // for output formats gives &f={fvalue}.
                        templateBuilder = templateBuilder.Append(param).Append("=").Append("{" + param + "value}");
                    }
                }

                rootTable.KeyValuePairs.Add(new KeyValuePair<UriTemplate, object>(new UriTemplate(emptyTemplate), "root"));

                if (hasParameters)
                    rootTable.KeyValuePairs.Add(new KeyValuePair<UriTemplate, object>(new UriTemplate(templateBuilder.ToString()), "root"));
            }            

            // For each child resource of the resource, e.g. Fields resource of a Layer resource
            // Create URIs for the child resource and its operations by recursively calling this
            // method
            foreach (ResourceSchema child in schema.ChildResources)
            {
                // Children are nested under the item URI, e.g. .../Layers/{LayersID}/Fields.
                SchemaToURIs(itemUri, child, ref rootTable);
            }
        }

        /// <summary>
        /// Expects the reader at the start of an object or at its first property, and leaves it
        /// just past the closing brace. The switch cases follow the order in which the names were
        /// added.
        /// </summary>
        public static ResourceSchema JsonToResourceSchema(JSONReader r)
        {
            IStringArray names = new StrArrayClass();
            ResourceSchema schema = new ResourceSchema();

            names.Add("resources");
            names.Add("name");
            names.Add("isCollection");
            names.Add("operations");

            if (r.IsStartOfObject()) r.Read();

            while (!r.IsEndOfObject())
            {
                switch (r.FindProperties(names))
                {
                    // resources list of child resources
                    case 0:                        
                        // The opening bracket is skipped, each element is parsed by the recursive
                        // call until the closing bracket, and the Read after the loop consumes
                        // that bracket.
                        if (r.CurrentTokenType == JSONTokenType.JSONStartArray)
                            r.Read();
                        while (r.CurrentTokenType != JSONTokenType.JSONEndArray)
                        {
                            ResourceSchema child = SchemaUtil.JsonToResourceSchema(r);
                            schema.ChildResources.Add(child);
                        }
                        r.Read();
                        break;

                    // name name of the resource
                    case 1:
                        schema.Name = r.ReadValueAsString();
                        break;

                    // isCollection whether the resource is a collection resource
                    case 2:
                        schema.IsCollection = r.ReadValueAsBoolean();
                        break;

                    // operations list of operations supported by the resource
                    case 3:
                        if (r.CurrentTokenType == JSONTokenType.JSONStartArray)
                            r.Read();
                        while (r.CurrentTokenType != JSONTokenType.JSONEndArray)
                        {
                            Operation op = SchemaUtil.GetOperation(r);
                            schema.Operations.Add(op);
                        }
                        r.Read();
                        break;
                }
            }

            // Consumes the closing brace so that a caller looping over an array sees the next
            // element or the array's end.
            r.Read();

            return schema;
        }

        /// <summary>
        /// A bare string element gives an operation with null parameter and format lists and
        /// postOnly false. An object element is parsed property by property, and any property left
        /// out keeps its default: no name, empty lists, postOnly false.
        /// </summary>
        public static Operation GetOperation(JSONReader r)
        {
            String opName = null;
            List<String> paramList = new List<String>();
            List<String> fmtList = new List<String>();
            bool postOnly = false;
            
            if (r.CurrentTokenType == JSONTokenType.JSONStartObject)
            {
                r.Read();
                IStringArray names = new StrArrayClass();
                names.Add("name");
                names.Add("parameters");
                names.Add("supportedOutputFormats");
                names.Add("postOnly");

                while (r.CurrentTokenType != JSONTokenType.JSONEndObject)
                {
                    switch (r.FindProperties(names))
                    {
                        // Operation name
                        case 0:
                            opName = r.ReadValueAsString();
                            break;
                        // Operation parameters, could be 0
                        case 1:
                            if (r.CurrentTokenType == JSONTokenType.JSONStartArray)
                                r.Read();
                            // Each array element is read as a string until the closing bracket,
                            // which is consumed after the loop.
                            while (r.CurrentTokenType != JSONTokenType.JSONEndArray)
                            {
                                paramList.Add(r.ReadValueAsString());
                            }
                            r.Read();
                            break;
                        // Supported output formats
                        case 2:
                            if (r.CurrentTokenType == JSONTokenType.JSONStartArray)
                                r.Read();
                            while (r.CurrentTokenType != JSONTokenType.JSONEndArray)
                            {
                                fmtList.Add(r.ReadValueAsString());
                            }
                            r.Read();
                            break;
                        // postOnly, by default is false
                        case 3:
                            postOnly = r.ReadValueAsBoolean();
                            break;
                    }
                }
                // Consumes the operation object's closing brace before the operation is built.
                r.Read();
                return new Operation(opName, paramList, fmtList, postOnly);
            }
            else
            {
                opName = r.ReadValueAsString();
                return new Operation(opName, null, null, false);
            }       
        }        
    }

    /// <summary>
    /// Holds one operation's name, parameters, output formats and post-only flag; its fields are
    /// set only in the constructor.
    /// </summary>
    class Operation
    {
        private String operationName;
        private List<String> parameterList;
        private List<String> supportedFormats;
        private bool isPostOnly;

        public String OperationName
        {
            get { return operationName; }
        }
        public List<String> Parameters
        {
            get { return parameterList; }
        }
        public bool IsPostOnly
        {
            get { return isPostOnly; }
        }
        public List<String> Formats
        {
            get { return supportedFormats; }
        }
        public Operation(String operationName, List<String> parameters, List<String> formats, bool isPostOnly)
        {
            this.operationName = operationName;
            this.parameterList = parameters;
            this.supportedFormats = formats;
            this.isPostOnly = isPostOnly;

            // When output formats are listed, "f" is appended to the parameters, creating the list
            // if it was null. The list passed in is modified itself, so the caller's list gains
            // "f" too.
            if (supportedFormats != null && supportedFormats.Count > 0)
            {
                if (parameterList == null)
                    parameterList = new List<String>();

                parameterList.Add("f");
            }
        }
    }

    class ResourceSchema
    {
        public ResourceSchema()
        {
            operations = new List<Operation>();
            childResources = new List<ResourceSchema>();            
        }

        private String name;
        private bool isCollection;        
        private List<Operation> operations;
        private List<ResourceSchema> childResources;        
        /// <summary>
        /// Both name lists are built on first read and kept, so operations or children added later
        /// are not reflected in them.
        /// </summary>
        private List<String> operationNames;
        private List<String> childResourceNames;        

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public bool IsCollection
        {
            get { return isCollection; }
            set { isCollection = value; }
        }

        public List<Operation> Operations
        {
            get 
            {
                return operations; 
            }
        }

        public List<String> OperationNames
        {
            get
            {
                if (operationNames == null)
                {
                    operationNames = new List<String>();
                    foreach (Operation op in Operations)
                    {                        
                        operationNames.Add(op.OperationName);
                    }
                }
                return operationNames;
            }
        }

        public bool HasChildResource
        {
            // True when at least one child resource has been added.
            get { return ChildResources.Count > 0; }
        }

        public List<ResourceSchema> ChildResources
        {
            get
            {
                return childResources;
            }
        }

        public List<String> ChildResourceNames
        {
            get
            {
                if (childResourceNames == null)
                {
                    childResourceNames = new List<String>(ChildResources.Count);
                    foreach (ResourceSchema child in ChildResources)
                    {
                        childResourceNames.Add(child.Name);
                    }
                }
                return childResourceNames;
            }
        }     

        /// <summary>
        /// Whether this resource schema contains a resource of resourceName
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public bool Contains(String resourceName)
        {            
            bool contains = false;
            if (String.Compare(resourceName, Name, true) == 0)
            {
                contains = true;
            }
            else
            {
                foreach (ResourceSchema child in ChildResources)
                {
                    if (child.Contains(resourceName))
                    {
                        contains = true;
                        break;
                    }
                }
            }
            return contains;
        }

        /// <summary>
        /// Find operation by operation name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Operation FindOperation(String name)
        {
            Operation op = null;
            foreach (Operation o in Operations)
            {
                if (String.Compare(name, o.OperationName, true) == 0)
                {
                    op = o;
                    break;
                }
            }
            if (op == null && HasChildResource)
            {
                foreach (ResourceSchema child in ChildResources)
                {
                    op = child.FindOperation(name);
                    if (op != null)
                        break;
                }
            }

            return op;
        }

        /// <summary>
        /// Find the resourece schema of a child resource in this resource schema. return null if 
        /// the child doesn't exist
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public ResourceSchema FindResource(String resourceName)
        {            
            // Returns this resource if its name matches ignoring case; otherwise the first match
            // found depth-first among the children, or null if none.
            if (String.Compare(resourceName, Name, true) == 0)
            {
                return this;
            }

            ResourceSchema result = null;
            foreach (ResourceSchema child in ChildResources)
            {
                result = child.FindResource(resourceName);
                if (result != null)
                    break;
            }         
            return result;
        }
    }
}
